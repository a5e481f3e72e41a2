/*
 * Shows the UpdateManager's current operation and progress, refreshing the label and progress bar
 * each time the manager raises its change events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torsalor.Updater.Controls;

namespace Torsalor.Updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly UpdateManager _updateManager;

        public MainWindow(UpdateManager updateManager)
        {
            InitializeComponent();
            updateManager.OperationChanged += OnUpdateOperationChanged;
            updateManager.ProgressChanged += OnUpdateProgressChanged;
            _updateManager = updateManager;
            // An initial refresh shows whatever state the manager already holds when the window
            // opens.
            UpdateOperation();
            UpdateProgress();
        }

        private void OnUpdateOperationChanged(object sender, EventArgs e)
        {
            // The events may come from the background update task, so each refresh runs through
            // the dispatcher on the UI thread.
            this.Dispatcher.Invoke(UpdateOperation);
        }
        private void OnUpdateProgressChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(UpdateProgress);
        }

        private void UpdateOperation()
        {
            UpdateProgressLabel.Content = _updateManager.Operation;
        }
        private void UpdateProgress()
        {
            // A null OperationCount makes the bar indeterminate; a value shows determinate
            // progress, with TotalOperationCount as the maximum.
            if (_updateManager.OperationCount is int value)
            {
                UpdateProgressBar.IsIndeterminate = false;
                UpdateProgressBar.Value = value;
            }
            else
            {
                UpdateProgressBar.IsIndeterminate = true;
            }
            UpdateProgressBar.Maximum = _updateManager.TotalOperationCount;
        }
    }
}
