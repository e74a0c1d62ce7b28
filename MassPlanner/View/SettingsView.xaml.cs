/*
 * Code-behind for the settings screen; the TopViewModel it is given becomes the DataContext before
 * the XAML loads, so the settings bind to the shared view model.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView
    {
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        public SettingsView(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;

            DataContext = TopViewModel;

            InitializeComponent();
        }
    }
}
