/*
 * Code-behind for the user limit popup, which keeps the TopViewModel and Navigation it is given
 * and closes itself through Navigation when its button is clicked.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for UserLimit.xaml
    /// </summary>
    public partial class UserLimit : Tools.IClose
    {
        private TopViewModel TopViewModel;

        private ViewModel.Navigation navigation;
        public ViewModel.Navigation Navigation
        {
            get { return navigation; }
            set { navigation = value; }
        }

        public UserLimit(TopViewModel topViewModel, ViewModel.Navigation navigation)
        {
            Navigation = navigation;

            TopViewModel = topViewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Asks the shared Navigation to close whichever popup is current, so this works only if
        /// the constructor received a non-null navigation.
        /// </summary>
        private void ButtonBase_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            Navigation.CloseCurrentPopup();
        }

        public void Close()
        {
            
        }
    }
}
