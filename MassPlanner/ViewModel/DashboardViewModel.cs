/*
 * Holds the dashboard's shared state: the navigation, profile and breadcrumb manager passed in, a
 * TabsViewModel for its panels, and the selected notification. Selecting the tab at index 4
 * refreshes Profile.Statistics, and choosing a non-null notification asks the profile to expand
 * it. BreadCrumb pairs display text with a command and an optional parameter.
 */
using System.Windows.Forms;
using System.Windows.Input;
using Domain = MassPlanner.Domain;
using System.Windows.Controls;


namespace MassPlanner.ViewModel
{
    public class DashboardViewModel : BaseViewModel
    {
        private Domain.Notification _selectedNotification;

        public Navigation Navigation { get; set; }
        public Domain.Profile Profile { get; set; }

        public IBreadCrumbManager BreadCrumbManager { get; set; }

        public DashboardViewModel(Navigation navigation, Domain.Profile profile, IBreadCrumbManager breadCrumbManager)
        {
            this.Navigation = navigation;
            Profile = profile;
            this.BreadCrumbManager = breadCrumbManager;
            DashboardTabs = new MassPlanner.View.Tools.TabsViewModel(10, 0);
            // The lambda reads Profile each time it fires, so if Profile is later replaced through
            // its setter, the newer profile's statistics are refreshed.
            DashboardTabs.RegisterSelectedIndexCallback(4, () => { Profile.Statistics.RefreshData(); });
        }

        public MassPlanner.View.Tools.TabsViewModel DashboardTabs { get; set; }

        public Domain.Notification SelectedNotification
        {
            get { return _selectedNotification; }
            // Clearing the selection with null skips expansion but still raises PropertyChanged.
            set
            {
                _selectedNotification = value;
                if (_selectedNotification != null)
                {
                    Profile.ExpandNotification(_selectedNotification);
                }
                RaisePropertyChanged();
            }
        }
    }
    /// <summary>
    /// Param stays null when the constructor is called without it.
    /// </summary>
    public class BreadCrumb
    {
        public BreadCrumb(string text, ICommand command, object param = null)
        {
            this.Text = text;
            this.Command = command;
            this.Param = param;
        }

        public string Text { get; set; }

        public ICommand Command { get; set; }

        public object Param { get; set; }
    }
}
