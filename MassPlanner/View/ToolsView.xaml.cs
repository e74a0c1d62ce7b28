/*
 * Code-behind for the tools screen; the TopViewModel it receives becomes the DataContext before
 * InitializeComponent, so the XAML bindings resolve against it.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for ToolsView.xaml
    /// </summary>
    public partial class ToolsView
    {
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        public ToolsView(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;

            DataContext = TopViewModel;

            InitializeComponent();
        }
    }
}
