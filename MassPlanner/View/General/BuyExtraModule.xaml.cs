/*
 * Code-behind for the buy extra module view; it only loads its XAML markup.
 */
namespace MassPlanner.View.General
{
    /// <summary>
    /// Interaction logic for BuyExtraModule.xaml
    /// </summary>
    public partial class BuyExtraModule 
    {
        public BuyExtraModule()
        {
            InitializeComponent();
        }
    }
}
