/*
 * Tests run UpdateManager end to end against a one-shot HTTP server on loopback and a real
 * executable built at run time with Reflection.Emit. They watch it through its OperationChanged,
 * ProgressChanged and UpdateCompleted events. The assertions read the recorded lists right after
 * Update returns, so they rely on Update having finished downloading, waiting and installing
 * before it returns. Each test gets its own temp directory for the downloaded file and the built
 * installers. Dispose removes that directory and closes the listener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Torsalor.Updater;
using Xunit;

namespace Torsalor.Tests
{
    public class UpdateManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets a separate
        /// directory.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "updater-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener _listener = new HttpListener();

        public UpdateManagerTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(_dir, true);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(3, false)]
        public void DownloadsThenRunsTheInstallerAndReportsItsExitCode(int exitCode, bool success)
        {
            // Exit code 0 is expected to report success and exit code 3 failure.
            var installer = BuildInstaller(exitCode);
            // No process has this name, so the wait step has nothing to wait for.
            var manager = NewManager("no-such-process-" + Guid.NewGuid().ToString("N"));
            var operations = new List<string>();
            // Records the (OperationCount, TotalOperationCount) pair at each progress event.
            var progress = new List<(int?, int)>();
            var results = new List<bool>();
            manager.OperationChanged += (s, e) => operations.Add(manager.Operation);
            manager.ProgressChanged += (s, e) => progress.Add((manager.OperationCount, manager.TotalOperationCount));
            manager.UpdateCompleted += (s, e) => results.Add(e.Success);

            manager.Update(Serve(200, installer));

            Assert.Equal(installer, File.ReadAllBytes(manager.LocalUpdateFileName));
            // A pair equal to (length, length) shows the download counted up to the full body size
            // that Serve announces with ContentLength64.
            Assert.Contains((installer.Length, installer.Length), progress);
            Assert.Equal(3, operations.Count);
            // Exactly one completion is reported, and its success flag follows the installer's
            // exit code.
            Assert.Equal(new[] { success }, results);
        }

        [Fact]
        public void WaitsForTheNamedProcessToEndBeforeInstalling()
        {
            // A copy of sleep under a name no other process has; it is ended a second after the
            // wait begins.
            var name = "tsw" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var sleeper = Path.Combine(_dir, name);
            // The test copies /bin/sleep, so it can only run on a Unix-like system.
            File.Copy("/bin/sleep", sleeper);
            // Sets the execute bit on the copy so that Process.Start can run it.
            Process.Start("chmod", $"+x {sleeper}").WaitForExit();
            var url = Serve(200, BuildInstaller(0));
            using (var process = Process.Start(sleeper, "60"))
            {
                var manager = NewManager(name);
                var exitedBeforeInstall = new List<bool>();
                manager.OperationChanged += (s, e) =>
                {
                    // When the wait step begins, a background task kills the sleeper after 1 s.
                    // When installing begins, the test records whether the sleeper had already
                    // exited.
                    if (manager.Operation.StartsWith("Waiting"))
                    { Task.Delay(1000).ContinueWith(t => process.Kill()); }
                    else if (manager.Operation.StartsWith("Installing"))
                    { exitedBeforeInstall.Add(process.HasExited); }
                };

                manager.Update(url);

                // A single true means installing began once, and only after the process had ended.
                Assert.Equal(new[] { true }, exitedBeforeInstall);
            }
        }

        [Fact]
        public void FailedDownloadCompletesWithoutSuccess()
        {
            var manager = NewManager("no-such-process-" + Guid.NewGuid().ToString("N"));
            var operations = new List<string>();
            var results = new List<bool>();
            manager.OperationChanged += (s, e) => operations.Add(manager.Operation);
            manager.UpdateCompleted += (s, e) => results.Add(e.Success);

            // A 404 with an empty body makes the download fail.
            manager.Update(Serve(404, new byte[0]));

            Assert.Equal(new[] { false }, results);
            // Only one operation was announced, so the failed download did not go on to the wait
            // or install steps.
            Assert.Single(operations);
        }

        /// <summary>
        /// Every manager downloads to Update.tmp inside this test's directory.
        /// </summary>
        private UpdateManager NewManager(string executableName) => new UpdateManager
        {
            ExecutableName = executableName,
            LocalUpdateFileName = Path.Combine(_dir, "Update.tmp"),
        };

        /// <summary>
        /// Serves one request on a free loopback port with the given status and body.
        /// </summary>
        private string Serve(int status, byte[] body)
        {
            // Binding to port 0 lets the OS choose a free port. The probe is stopped at once so
            // that HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var prefix = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            // GetContext blocks until a request arrives, so the task answers exactly one request
            // and then ends.
            Task.Run(() =>
            {
                var context = _listener.GetContext();
                context.Response.StatusCode = status;
                // Setting the length tells the client the total size of the body, which the
                // progress assertion uses.
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            // Any path under the prefix reaches the listener, and "setup.exe" gives the download a
            // file name.
            return prefix + "setup.exe";
        }

        /// <summary>
        /// A real program whose Main returns the given exit code; Mono runs it as the installer.
        /// </summary>
        private byte[] BuildInstaller(int exitCode)
        {
            var name = "Installer" + exitCode;
            // With Save access and _dir as the directory, Save writes the executable into the test
            // directory.
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, _dir);
            var type = assembly.DefineDynamicModule(name, name + ".exe").DefineType("Program", TypeAttributes.Public);
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(int), Type.EmptyTypes);
            var il = main.GetILGenerator();
            // Main pushes the exit code and returns it, which becomes the process exit code.
            il.Emit(OpCodes.Ldc_I4, exitCode);
            il.Emit(OpCodes.Ret);
            type.CreateType();
            // Setting a console entry point makes the saved file a runnable program.
            assembly.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            assembly.Save(name + ".exe");
            // The bytes are read back so the test can compare them with the downloaded file.
            return File.ReadAllBytes(Path.Combine(_dir, name + ".exe"));
        }
    }
}
