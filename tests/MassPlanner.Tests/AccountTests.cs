/*
 * Checks Account through its public calls. NewAccount gives an invalid, inactive account whose
 * group, page and wall flags depend on the platform. Setting a valid status and then editing
 * credentials, or reporting a temporary error, moves AccountStatus and IsActive. UpdateGroups and
 * UpdatePages sync the lists by link, and AccountEp.FilterPostText cuts or replaces text per
 * platform. Each test builds its own account, so the tests share no account state.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Threading;
using MassPlanner.Domain;
using Xunit;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Accounts: destinations per platform, status changes, synced groups and pages, platform text filters.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the dispatcher is initialized before every
        /// test, whichever runs first.
        /// </summary>
        public AccountTests()
        {
            // The synced lists announce their changes on the UI thread.
            DispatcherHelper.Initialize();
        }

        /// <summary>
        /// The columns are the platform, then the expected HasGroups, HasPages and HasWall: Twitter
        /// offers only a wall and Pinterest only pages.
        /// </summary>
        [Theory]
        [InlineData(Platform.Facebook, true, true, true)]
        [InlineData(Platform.GooglePlus, true, true, true)]
        [InlineData(Platform.Twitter, false, false, true)]
        [InlineData(Platform.Pinterest, false, true, false)]
        public void NewAccount_OffersThePlatformsDestinations(Platform platform, bool groups, bool pages, bool wall)
        {
            var account = Account.NewAccount("Alice", platform);

            Assert.Equal(AccountStatus.Invalid, account.AccountStatus);
            Assert.False(account.IsActive);
            Assert.Equal(new[] { groups, pages, wall }, new[] { account.HasGroups, account.HasPages, account.HasWall });
        }

        [Fact]
        public void EditedCredentials_MakeValidAccountInvalidAgain()
        {
            var account = Account.NewAccount("Alice", Platform.Facebook);
            account.Email = "alice@example.com";
            account.Password = "secret";
            // The account only becomes active after SetValidStatus; this is the baseline that the
            // password edit below must undo.
            account.SetValidStatus();
            Assert.True(account.IsActive);

            // Changing only the password is enough to drop the account back to Invalid and make it
            // verifiable again.
            account.Password = "changed";

            Assert.Equal(AccountStatus.Invalid, account.AccountStatus);
            Assert.False(account.IsActive);
            Assert.True(account.CanVerifyAccount);
        }

        [Fact]
        public void TemporaryError_IsRestoredToPreviousStatus()
        {
            var account = Account.NewAccount("Alice", Platform.Twitter);
            account.SetValidStatus();

            account.SetTemporaryErrorStatus();
            // Reported again before the connection comes back.
            account.SetTemporaryErrorStatus();
            Assert.Equal(AccountStatus.NoInternetConnection, account.AccountStatus);
            Assert.False(account.IsActive);
            // RestoreStatus must give Valid, not NoInternetConnection, so the second error report
            // above must not replace the status remembered by the first.
            account.RestoreStatus();

            Assert.Equal(AccountStatus.Valid, account.AccountStatus);
            Assert.True(account.IsActive);
        }

        [Fact]
        public void SyncedGroupsAndPages_KeepKnownLinksDropGoneAndAddNew()
        {
            var account = Account.NewAccount("Alice", Platform.Facebook);
            // kept is held by reference so the test can check that the later sync keeps this very
            // object, not the new Group with the same link.
            var kept = new Group("Kept", "g/kept", 10);
            account.UpdateGroups(new[] { new Group("Gone", "g/gone", 5), kept });
            account.UpdatePages(new[] { new Page("Old page", "p/old") });
            var changed = new List<string>();
            // Subscribed after the first sync, so only notifications from the second UpdateGroups
            // and UpdatePages are recorded.
            account.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            account.UpdateGroups(new[] { new Group("Kept again", "g/kept", 11), new Group("New", "g/new", 1) });
            account.UpdatePages(new[] { new Page("New page", "p/new") });

            // g/gone is dropped, g/kept stays first and g/new is added after it; the page list is
            // replaced the same way.
            Assert.Equal(new[] { "g/kept", "g/new" }, account.GroupList.Select(x => x.Link));
            Assert.Same(kept, account.GroupList[0]);
            Assert.Equal(new[] { "p/new" }, account.PageList.Select(x => x.Link));
            Assert.Contains("GroupListCount", changed);
            Assert.Contains("PageListCount", changed);
        }

        /// <summary>
        /// Twitter allows 140 characters, 117 with an image, 10 fewer with a link after a space;
        /// Pinterest cuts from 500 on to 490 plus "..".
        /// </summary>
        [Theory]
        [InlineData(Platform.Twitter, 200, false, false, 140)]
        [InlineData(Platform.Twitter, 200, true, false, 117)]
        [InlineData(Platform.Twitter, 200, true, true, 107)]
        [InlineData(Platform.Twitter, 100, false, false, 100)]
        [InlineData(Platform.Pinterest, 600, true, false, 492)]
        [InlineData(Platform.Pinterest, 499, false, false, 499)]
        [InlineData(Platform.Facebook, 1000, true, true, 1000)]
        public void PostText_IsCutToThePlatformsLimit(Platform platform, int length, bool hasImage, bool withLink, int expectedLength)
        {
            var text = new string('a', length);
            // The 24-character prefix replaces the first 24 letters, so the length stays as given;
            // for Twitter with an image, 117 minus 10 gives 107.
            if (withLink) text = "see https://example.com " + text.Substring(24);
            var account = Account.NewAccount("Alice", platform);

            var result = account.AccountEp.FilterPostText(text, hasImage);

            Assert.Equal(expectedLength, result.Length);
            // A cut text ends with "..": Pinterest at 600 keeps 490 letters plus two dots, 492 in
            // all, while 499 is under 500 and comes back unchanged.
            Assert.Equal(expectedLength < length, result.EndsWith(".."));
            // Trimming the dots and checking the prefix shows the cut keeps the start of the text.
            Assert.StartsWith(result.TrimEnd('.'), text);
        }

        [Theory]
        [InlineData(Platform.Twitter, "    ")]
        [InlineData(Platform.Pinterest, " ")]
        public void EmptyPostText_IsReplacedSoSomethingIsSent(Platform platform, string expected)
        {
            var account = Account.NewAccount("Alice", platform);

            // An empty text comes back as four spaces for Twitter and one for Pinterest, never as
            // an empty string.
            Assert.Equal(expected, account.AccountEp.FilterPostText("", false));
        }
    }
}
