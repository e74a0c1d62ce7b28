/*
 * Code-behind for the add campaign screen; it keeps the TopViewModel it is given and makes it the
 * DataContext before loading the XAML, so every binding resolves against that shared view model.
 */
using MassPlanner.ViewModel;

namespace MassPlanner.View
{
    /// <summary>
    /// Interaction logic for CampaignsAddView.xaml
    /// </summary>
    public partial class CampaignsAddView
    {
       
        private TopViewModel topViewModel;

        public TopViewModel TopViewModel
        {
            get { return topViewModel; }
            set { topViewModel = value; }
        }

        public CampaignsAddView(TopViewModel topViewModel)
        {
            TopViewModel = topViewModel;

            DataContext = TopViewModel; 
            
            InitializeComponent();
        }
    }
}
