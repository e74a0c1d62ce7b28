/*
 * Code-behind for the profile statistics view; it only loads its XAML markup.
 */
namespace MassPlanner.View.General
{
    /// <summary>
    /// Interaction logic for ProfileStatistics.xaml
    /// </summary>
    public partial class ProfileStatistics
    {
        public ProfileStatistics()
        {
            InitializeComponent();
        }
    }
}
