/*
 * Code-behind for the destination list edit screen; the TopViewModel it is given becomes the
 * DataContext before the XAML loads. The screen edits DestinationListViewModel.CurrentDestinationList.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for DestinationsEditView.xaml
    /// </summary>
    public partial class DestinationsEditView
    {
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        public DestinationsEditView(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;

            DataContext = TopViewModel;

            InitializeComponent();
        }
    }
}
