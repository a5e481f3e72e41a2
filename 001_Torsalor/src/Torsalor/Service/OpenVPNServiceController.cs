/*
 * Controls the OpenVPN legacy Windows service: looks it up by name, reports whether it and the
 * interactive service are installed, stops it, and starts it with retries. Start first stops a
 * running instance, then makes up to three start attempts.
 */
using Torsalor.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;

namespace Torsalor.Service
{
    public static class OpenVPNServiceController
    {
        private static ServiceController _service;
        private static ServiceController _interactiveService;

        /// <summary>
        /// A lookup that finds nothing caches null, so each later access queries the service list
        /// again.
        /// </summary>
        private static ServiceController Service { get => _service ?? (_service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals("OpenVPNServiceLegacy", StringComparison.InvariantCultureIgnoreCase))); }
        private static ServiceController InteractiveService { get => _interactiveService ?? (_interactiveService = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals("OpenVPNServiceInteractive", StringComparison.InvariantCultureIgnoreCase))); }
        /// <summary>
        /// Refresh is needed because ServiceController keeps the Status from its last query.
        /// </summary>
        private static bool Running { get { if (Service == null) { return false; } Service.Refresh(); return Service.Status == ServiceControllerStatus.Running; } }
        private static bool InteractiveRunning { get { if (InteractiveService == null) { return false; } InteractiveService.Refresh(); return InteractiveService.Status == ServiceControllerStatus.Running; } }

        public static bool Installed { get => Service != null; }
        public static bool InteractiveInstalled { get => InteractiveService != null; }

        public static void Start()
        {
            if (!Installed) { return; }

            Stop();

            Logger.DefaultInstance.Write("OpenVPNService: Start");

            List<Exception> attempts = new List<Exception>();

            // Each attempt waits up to 20 seconds for Running; the first success returns, and
            // three failures are thrown together in one AggregateException.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    Service.Start();
                    Service.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, 20));
                }
                catch (Exception ex)
                {
                    attempts.Add(ex);
                    continue;
                }

                return;
            }

            throw new AggregateException($"Failed to start {"OpenVPNServiceLegacy"} after {3} attempt(s).", attempts);
        }

        public static void Stop()
        {
            if (Installed && Running)
            {
                Logger.DefaultInstance.Write("OpenVPNService: Stop");
                Service.Stop();
                // Waits with no timeout, so Start blocks until the service has stopped.
                Service.WaitForStatus(ServiceControllerStatus.Stopped);
            }
        }
    }
}
