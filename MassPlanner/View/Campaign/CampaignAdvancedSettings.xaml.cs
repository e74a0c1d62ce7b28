/*
 * Code-behind for a campaign popup that keeps the TopViewModel and Navigation passed in by its
 * creator and implements Tools.IClose so the navigation can close it; it sets no DataContext, so
 * its XAML does not bind to either object through it.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for CampaignAdvancedSettings.xaml
    /// </summary>
    public partial class CampaignAdvancedSettings : Tools.IClose
    {
        private TopViewModel TopViewModel;

        private ViewModel.Navigation navigation;
        public ViewModel.Navigation Navigation
        {
            get { return navigation; }
            set { navigation = value; }
        }
        
        /// <summary>
        /// Both references are stored before InitializeComponent, so any handler raised while the
        /// XAML loads already finds them set.
        /// </summary>
        public CampaignAdvancedSettings(TopViewModel topViewModel, ViewModel.Navigation navigation)
        {
            Navigation = navigation;
            
            TopViewModel = topViewModel;

            InitializeComponent();
        }

        public void Close()
        {
            
        }
    }
}
