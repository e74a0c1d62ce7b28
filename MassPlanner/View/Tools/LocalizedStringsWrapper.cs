/*
 * Exposes the localized strings to XAML bindings (App.xaml resource "Loc"):
 * {Binding Source={StaticResource Loc}, Path=Localizations.Key}. Refresh, called after a culture
 * change, raises a change of Localizations on the resource instance so every bound text reloads.
 */
using System.ComponentModel;
using MassPlanner.Properties;

namespace MassPlanner.View.Tools
{
    public class LocalizedStringsWrapper : INotifyPropertyChanged
    {
        /// <summary>
        /// The instance XAML created last (the application resource); null until App.xaml loads,
        /// so a Refresh before that changes nothing.
        /// </summary>
        private static LocalizedStringsWrapper instance;

        private readonly Localizations localizations = new Localizations();

        public LocalizedStringsWrapper()
        {
            instance = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Localizations Localizations
        {
            get { return localizations; }
        }

        public static void Refresh()
        {
            var current = instance;
            if (current == null) return;
            var handler = current.PropertyChanged;
            if (handler != null) handler(current, new PropertyChangedEventArgs("Localizations"));
        }
    }
}
