/*
 * Code-behind for the destination lists screen; the TopViewModel it is given becomes the
 * DataContext before the XAML loads, so the list, add, edit and delete bind to the shared view
 * model.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for DestinationsView.xaml
    /// </summary>
    public partial class DestinationsView
    {
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        public DestinationsView(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;

            DataContext = TopViewModel;

            InitializeComponent();
        }
    }
}
