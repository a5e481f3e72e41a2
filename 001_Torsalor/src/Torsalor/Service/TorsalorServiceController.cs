using Torsalor.Logging;
using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Linq;

namespace Torsalor.Service
{
	/// <summary>
	/// A controller class to start and stop the service from the main process
	/// </summary>
	public static class TorsalorServiceController
	{
		/// <summary>
		/// Tries to find the service in the system
		/// </summary>
		private static ServiceController _service;

		private static ServiceController Service
		{
			get
			{
				// The lookup is cached only once it finds the service; while the service is
				// absent, every access enumerates all services again, so installing it later is
				// picked up without a restart.
				return _service ?? (_service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName.Equals("PeldeToService", StringComparison.InvariantCultureIgnoreCase)));
			}
		}

		/// <summary>
		/// Returns whether or not the service is running.
		/// </summary>
		private static bool Running
		{
			get
			{
				if (Service == null)
				{
					return false;
				}
				// ServiceController caches Status, so Refresh is needed to read the current state
				// rather than the one seen at the last query.
				Service.Refresh();
				return Service.Status == ServiceControllerStatus.Running;
			}
		}

		/// <summary>
		/// Returns whether or not the service is installed.
		/// </summary>
		public static bool Installed
		{
			get
			{
				return Service != null;
			}
		}

		/// <summary>
		/// Ensures the service is running. Will attempt a start 3 times. Throw an AggregateException containing all attempts if it cant be started.
		/// </summary>
		public static void Start()
		{
			if (!Installed)
			{
				return;
			}
			// Stopping first makes Start a restart when the service is already running, since
			// Start on a running service would throw.
			Stop();
			Logger.DefaultInstance.Write("PeldeToService: Start");
			const int attempts = 3;
			var exceptions = new List<Exception>();
			for (int i = 0; i < attempts; i++)
			{
				try
				{
					Logger.DefaultInstance.Write("Service: Attempting to start...");
					// A start that is still pending from an earlier attempt is waited for, not started again.
					Service.Refresh();
					if (Service.Status == ServiceControllerStatus.Stopped)
					{
						Service.Start();
					}
					// Each attempt waits up to 20 seconds, so a full failure can block the caller
					// for about a minute plus the start calls.
					Service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
					break;
				}
				catch (Exception exception)
				{
					Logger.DefaultInstance.Write($"Service: Attempt failed: {exception.Message}");
					exceptions.Add(exception);
				}
			}
			// Only all three attempts failing throws; any success breaks out early with fewer
			// recorded exceptions.
			if (exceptions.Count == attempts)
			{
				throw new AggregateException($"Failed to start {"PeldeToService"} after {attempts} attempt(s).", exceptions);
			}
		}

		/// <summary>
		/// Ensures the service is stopped
		/// </summary>
		public static void Stop()
		{
			try
			{
				if (Installed && Running)
				{
					Logger.DefaultInstance.Write($"PeldeToService: Stop");
					Service.Stop();
					// Waits with no timeout, so this blocks until the service reports Stopped.
					Service.WaitForStatus(ServiceControllerStatus.Stopped);
				}
			}
			catch (Exception e)
			{
				Logger.DefaultInstance.Write($"Service: Failed to stop: {e.Message}");
			}
		}

		public static void Restore()
		{
			if (InternalExecuteCommand(128))
			{
				Logger.DefaultInstance.Write("Service: Unloading all filters and updating firewall");
			}
		}

		public static void DisableUnsecureTraffic()
		{
			if (InternalExecuteCommand(129))
			{
				Logger.DefaultInstance.Write("Service: Blocking unsecure traffic");
			}
		}

		public static void RestoreTraffic()
		{
			if (InternalExecuteCommand(130))
			{
				Logger.DefaultInstance.Write("Service: Reenabling all TCP traffic");
			}
		}

		public static void UpdateDns()
		{
			if (InternalExecuteCommand(131))
			{
				Logger.DefaultInstance.Write("Service: Updated DNS settings");
			}
		}

		public static void RestoreDns()
		{
			if (InternalExecuteCommand(132))
			{
				Logger.DefaultInstance.Write("Service: Restored DNS settings");
			}
		}

		public static void FirewallRestore()
		{
			if (InternalExecuteCommand(133))
			{
				Logger.DefaultInstance.Write("Service: Restoring firewall settings");
			}
		}

		public static void FirewallDisableUnsecure()
		{
			if (InternalExecuteCommand(134))
			{
				Logger.DefaultInstance.Write("Service: Updating firewall to block unsecure traffic");
			}
		}

		public static void FirewallDisableAll()
		{
			if (InternalExecuteCommand(135))
			{
				Logger.DefaultInstance.Write("Service: Updating firewall to block all traffic");
			}
		}

		public static void MonitorOpenVPN()
		{
			if (InternalExecuteCommand(136))
			{
				Logger.DefaultInstance.Write("Service: Start OpenVPN monitoring");
			}
		}

		/// <summary>
		/// Execute an internal command as long as the service is running.
		/// </summary>
		private static bool InternalExecuteCommand(int command)
		{
			// Commands are silently dropped when the service is missing or stopped; callers learn
			// this only from the false result.
			if (Installed && Running)
			{
				// Custom service commands must lie in 128 to 255, which is why every code here
				// starts at 128.
				Service.ExecuteCommand(command);
				return true;
			}
			return false;
		}
	}
}
