/*
 * Code-behind for the single post edit view; it only loads its XAML markup.
 */
namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for PostSingleEdit.xaml
    /// </summary>
    public partial class PostSingleEdit
    {
        public PostSingleEdit()
        {
            InitializeComponent();
        }
    }
}
