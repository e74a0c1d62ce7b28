/*
 * Checks each offered language by switching the thread's UI culture and comparing Localizations
 * texts with the invariant resource set. The previous culture is restored in a finally block so
 * later tests are not affected.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Threading;
using MassPlanner.Properties;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Language setting: each language the settings offer gives its own texts through Localizations.
    /// </summary>
    public class LocalizationTests
    {
        [Fact]
        public void EveryOfferedLanguage_GivesItsOwnTexts()
        {
            var previous = Thread.CurrentThread.CurrentUICulture;
            // tryParents is false, so only the invariant set's own entries are read; these are the
            // English texts each language is compared with.
            var english = Localizations.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)
                .Cast<DictionaryEntry>().ToList();
            try
            {
                foreach (var culture in new[] { "fr-FR", "pl-PL", "ro-RO", "pt-BR" })
                {
                    // The UI culture is what LocalServices.ChangeCulture sets for the chosen language.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture);

                    Assert.NotEqual("Cancel", Localizations.General_Cancel);
                    Assert.NotEqual("Where to publish", Localizations.Campaign_WhereToPublish);
                    Assert.Contains("{0}", Localizations.StatusInfo_AddAccount);
                    int own = english.Count(x => Localizations.ResourceManager.GetString((string)x.Key) != (string)x.Value);
                    // More than nine tenths of the entries must differ from English; with 200
                    // entries, at least 181 must differ.
                    Assert.True(own * 10 > english.Count * 9, culture + ": " + own + " of " + english.Count);
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = previous;
            }
        }
    }
}
