/*
 * Code-behind for the RSS view; it only loads its XAML markup.
 */
namespace MassPlanner.View.Campaign
{
    /// <summary>
    /// Interaction logic for Rss.xaml
    /// </summary>
    public partial class Rss
    {
        public Rss()
        {
            InitializeComponent();
        }
    }
}
