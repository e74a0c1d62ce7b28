/*
 * Code-behind for the account list screen; it stores the TopViewModel it is given and sets it as
 * DataContext before the XAML loads, so the bindings use that shared instance.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for MyAccountsView.xaml
    /// </summary>
    public partial class MyAccountsView
    {
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        public MyAccountsView(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;

            DataContext = TopViewModel;
           
            InitializeComponent();
        }
    }
}
