using System.Windows;

namespace DorriRen.UI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the element tree declared in MainWindow.xaml; the window stays empty until
            // this runs.
            this.InitializeComponent();
        }
    }
}
