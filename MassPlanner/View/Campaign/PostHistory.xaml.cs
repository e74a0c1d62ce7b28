/*
 * Code-behind for the post history view; it only loads its XAML markup.
 */
namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for PostHistory.xaml
    /// </summary>
    public partial class PostHistory
    {
        public PostHistory()
        {
            InitializeComponent();
        }
    }
}
