using System.ComponentModel;
using System.Windows;
using Torsalor.Windows.ViewModels;

namespace Torsalor.Windows
{
    /// <summary>
    /// Interaction logic for DialogWindow.xaml
    /// </summary>
    public partial class DialogWindow : Window
    {
        private readonly DialogViewModel _model;

        public DialogWindow()
        {
            InitializeComponent();

            // MainWindow keeps this one window and shows it modally for every DialogEvent, so a
            // finished dialog is hidden, which also ends ShowDialog.
            _model = new DialogViewModel();
            _model.DialogCompleted += (s, e) => Hide();
            DataContext = _model;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Closing an open dialog answers it with no result (the publisher's default) and
            // keeps the window for the next one.
            if (IsVisible)
            {
                e.Cancel = true;
                _model.DialogCommand.Execute(null);
            }

            base.OnClosing(e);
        }
    }
}
