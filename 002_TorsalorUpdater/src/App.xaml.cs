/*
 * Parses the command line and, if it holds an update URL and an executable name, starts an
 * UpdateManager on a background task and shows a progress window for it; otherwise the app exits
 * at once. When the manager reports completion, a failure shows a message box and the app shuts
 * down.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Torsalor.Updater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            var args = GetArgs(e.Args, "updateUrl");
            // Both keys are required: the first argument without a dash becomes updateUrl, while
            // exeName must be a dash option such as -exeName=app.exe.
            if (args.TryGetValue("updateUrl", out var updateUrl) && args.TryGetValue("exeName", out var exeName))
            {
                var manager = new UpdateManager();
                manager.ExecutableName = exeName;
                manager.UpdateCompleted += UpdateCompleted;
                if (args.TryGetValue("localFile", out var localFile))
                { manager.LocalUpdateFileName = localFile; }
                // UpdateCompleted is subscribed before the task starts, so a quick completion is
                // still handled.
                Task.Run(() => manager.Update(updateUrl));

                var window = new MainWindow(manager);
                window.Show();
            }
            else
            { Shutdown(); }
        }

        private void UpdateCompleted(object sender, UpdateEventArgs e)
        {
            if (!e.Success)
            { MessageBox.Show("Update failed."); }
            // The event may come from the worker thread, so Shutdown is marshalled to the
            // dispatcher.
            Application.Current.Dispatcher.Invoke(Shutdown);
        }

        private Dictionary<string, string> GetArgs(IEnumerable<string> args, string defaultKey = null)
        {
            var argsDict = new Dictionary<string, string>();

            if (args != null)
            {
                foreach (var arg in args)
                {
                    if (!arg.StartsWith("-"))
                    {
                        if (defaultKey != null)
                        { argsDict[defaultKey] = arg; }
                        defaultKey = null;
                    }
                    else
                    {
                        var parts = arg.Split(new[] { ':', '=' }, 2);
                        string key = parts[0].Replace("-", string.Empty), value = null;
                        if (parts.Length > 1)
                        { value = parts[1]; }
                        argsDict[key] = value;
                    }
                }
            }

            return argsDict;
        }
    }
}
