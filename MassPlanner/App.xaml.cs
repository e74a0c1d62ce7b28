/*
 * Defines the WPF Application that Program creates and runs; it only loads App.xaml.
 */
namespace MassPlanner {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        public App()
            : base()
        {
            this.InitializeComponent();
        }
    }
}
