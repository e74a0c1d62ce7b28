/*
 * Code-behind for the popup that edits a campaign's post list, opened in edit mode or not
 * according to the flag it receives. Its Close, reached through Tools.IClose, hands cancellation
 * to the campaign view model, and it keeps the post list from scrolling by itself.
 */
using System.Windows;
using MassPlanner.ViewModel;

namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for EditPostList.xaml
    /// </summary>
    public partial class EditPostList : Tools.IClose
    {
        private TopViewModel TopViewModel;

        private ViewModel.Navigation navigation;
        public ViewModel.Navigation Navigation
        {
            get { return navigation; }
            set { navigation = value; }
        }

        private bool editMode;
        public bool EditMode
        {
            get { return editMode; }
            set { editMode = value; }
        }

        public EditPostList(TopViewModel topViewModel, ViewModel.Navigation navigation, bool editMode)
        {

            Navigation = navigation;

            EditMode = editMode;

            TopViewModel = topViewModel;

            InitializeComponent();
        }

        /// <summary>
        /// Closing goes through CampaignViewModel.CancelEditPostList instead of only hiding the
        /// view, so the campaign view model ends the edit it began.
        /// </summary>
        public void Close()
        {
            TopViewModel.CampaignViewModel.CancelEditPostList();
        }

        /// <summary>
        /// Marking the request handled stops the surrounding ScrollViewer from jumping to an item
        /// when it is focused or selected.
        /// </summary>
        private void EditPostListView_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
