/*
 * Code-behind for the dashboard, bound to the shared TopViewModel, which also shows a fixed change
 * log and opens its hyperlinks in the external browser.
 */
using System.Windows.Navigation;
using MassPlanner.DTO.Services;
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView 
    {
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        /// <summary>
        /// Static and public, so one text is shared by every dashboard; it is copied into
        /// tbChangeLog each time a dashboard is constructed.
        /// </summary>
        public static string ChangeLog = "\r\nVersion 2.0.2.4\r\n - Fixed G+ publishing issue (image and link)\r\n - Added manual log in option for accounts\r\n";

        public DashboardView(TopViewModel topViewModel)
        {            
            TopViewModel = topViewModel;

            DataContext = TopViewModel;

            InitializeComponent();

            // This must follow InitializeComponent, which creates tbChangeLog; before that call
            // the field is still null.
            tbChangeLog.Text = ChangeLog;
        }

        /// <summary>
        /// The link target goes to CampaignServices.OpenExternalBrowser, and the event is marked
        /// handled so WPF does not also try to navigate inside the application.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            CampaignServices.OpenExternalBrowser(e.Uri.AbsoluteUri);

            e.Handled = true;
        }

    }
}
