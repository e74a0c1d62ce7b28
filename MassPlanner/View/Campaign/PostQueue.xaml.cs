/*
 * Code-behind for the post queue list, which lets the user reorder Post items by drag and drop and
 * keeps the list from scrolling by itself when an item is focused.
 */
using System.Windows;
using System.Windows.Controls;
using MassPlanner.Domain;
using MassPlanner.View.Tools;

namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for PostQueue.xaml
    /// </summary>
    public partial class PostQueue : UserControl
    {
        public PostQueue()
        {
            InitializeComponent();

            Loaded += PostQueue_Loaded;
        }

        /// <summary>
        /// The drag-drop manager is attached on Loaded, once postQueueListView exists in the visual
        /// tree; opacity 0.9 leaves the dragged copy slightly see-through.
        /// </summary>
        private void PostQueue_Loaded(object sender, RoutedEventArgs e)
        {
            var dragMgr = new ListViewDragDropManager<Post>(this.postQueueListView);
            dragMgr.DragAdornerOpacity = 0.9;
        }

        /// <summary>
        /// Handling the request stops the list's ScrollViewer from jumping to the focused or
        /// selected post.
        /// </summary>
        private void PostQueueListView_OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            e.Handled = true;
        }
    }
}
