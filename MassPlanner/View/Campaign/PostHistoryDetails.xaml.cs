/*
 * Code-behind for the details view of one post from the history; it binds its XAML to that post
 * and keeps the TopViewModel and Navigation it is given.
 */
using MassPlanner.Domain;
using MassPlanner.ViewModel;

namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for PostHistoryDetails.xaml
    /// </summary>
    public partial class PostHistoryDetails
    {
        private TopViewModel TopViewModel;

        private ViewModel.Navigation navigation;
        public ViewModel.Navigation Navigation
        {
            get { return navigation; }
            set { navigation = value; }
        }

        private Post post;
        public Post Post
        {
            get { return post; }
            set { post = value; }
        }

        /// <summary>
        /// DataContext is set to the post before InitializeComponent, so the XAML bindings resolve
        /// against the Post, not the TopViewModel, from the start.
        /// </summary>
        public PostHistoryDetails(TopViewModel topViewModel, ViewModel.Navigation navigation, Post post)
        {
            Navigation = navigation;

            Post = post;

            TopViewModel = topViewModel;
            
            DataContext = Post; 

            InitializeComponent();
        }
    }
}
