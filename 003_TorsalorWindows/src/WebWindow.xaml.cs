using System.ComponentModel;
using System.Windows;

namespace Torsalor.Windows
{
    /// <summary>
    /// Interaction logic for WebWindow.xaml
    /// </summary>
    public partial class WebWindow : Window
    {
        public WebWindow()
        {
            InitializeComponent();
        }

        public void Navigate(string url)
        {
            Browser.Navigate(url);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // MainWindow keeps this one window and shows it again for every WebOpenEvent, so
            // closing only hides it.
            e.Cancel = true;
            Hide();

            base.OnClosing(e);
        }
    }
}
