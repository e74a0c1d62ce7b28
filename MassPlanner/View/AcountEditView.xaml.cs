/*
 * Code-behind for the account edit screen; the TopViewModel passed in becomes the DataContext
 * before the XAML loads, so the screen's bindings read and write the shared view model.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for AcountEditView.xaml
    /// </summary>
    public partial class AcountEditView
    {
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        public AcountEditView(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;

            DataContext = TopViewModel;          

            InitializeComponent();
        }
    }
}
