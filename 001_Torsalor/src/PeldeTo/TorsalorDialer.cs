using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Torsalor.Logging;
using Torsalor.OpenVPN;
using Torsalor.Service;

namespace PeldeTo
{
	/// <summary>
	/// Dials the tunnel: writes the OpenVPN configuration, starts the OpenVPN service and drives
	/// OpenVPN over its management port. Connect and Disconnect queue their work, which runs in
	/// order on the thread pool, so events arrive on other threads.
	/// </summary>
	public sealed class TorsalorDialer
	{
		private const int ManagementAttempts = 10;

		private readonly object _lock = new object();
		private Task _work = Task.CompletedTask;
		private OpenVPNManagementClient _client;
		// Each Connect or Disconnect takes a new number; a dial that is no longer the latest stops.
		private int _dial;

		public static TorsalorDialer DefaultInstance { get; } = new TorsalorDialer();

		public string Server { get; private set; }

		public event EventHandler Connected;
		public event EventHandler Disconnected;
		public event EventHandler<CredentialsEventArgs> CredentialsRequired;
		public event EventHandler<ConnectionErrorEventArgs> Error;

		private TorsalorDialer()
		{
		}

		public void Connect(string server, PeldeToProtocol protocol)
		{
			Server = server;
			int dial = Interlocked.Increment(ref _dial);
			Logger.DefaultInstance.Write($"Dialer: Connect {server} ({protocol})", "dialer");
			Enqueue(() => Dial(server, dial));
		}

		/// <summary>
		/// Ends the session and stops the service, then raises Disconnected, also when no session
		/// was open.
		/// </summary>
		public void Disconnect()
		{
			Interlocked.Increment(ref _dial);
			Enqueue(() =>
			{
				try
				{
					CloseSession();
					OpenVPNServiceController.Stop();
				}
				finally
				{
					Disconnected?.Invoke(this, EventArgs.Empty);
				}
			});
		}

		/// <summary>
		/// Disconnect done on the caller's thread, for exit: raises no events.
		/// </summary>
		public void ForceDisconnect()
		{
			Interlocked.Increment(ref _dial);
			try
			{
				CloseSession();
				OpenVPNServiceController.Stop();
			}
			catch (Exception ex)
			{
				Logger.DefaultInstance.Write($"Dialer: ForceDisconnect failed: {ex.Message}", "dialer");
			}
		}

		private bool IsLatest(int dial) => Volatile.Read(ref _dial) == dial;

		private void Dial(string server, int dial)
		{
			if (!IsLatest(dial))
				return;

			// The old session is closed quietly; the service restart below ends its tunnel.
			CloseSession();

			if (!OpenVPNConfig.WriteConfiguration(server))
			{
				Error?.Invoke(this, new ConnectionErrorEventArgs("No OpenVPN configuration template."));
				return;
			}

			OpenVPNServiceController.Start();

			var client = new OpenVPNManagementClient();
			client.HoldReceived += OnHoldReceived;
			client.PasswordRequired += OnPasswordRequired;
			client.AuthFailed += OnAuthFailed;
			client.Connected += OnConnected;
			client.Disconnected += OnSessionEnded;

			// OpenVPN opens its management port a little after the service starts.
			for (int attempt = 1; ; attempt++)
			{
				if (!IsLatest(dial))
					return;
				try
				{
					client.Connect();
					break;
				}
				catch (SocketException) when (attempt < ManagementAttempts)
				{
					Thread.Sleep(1000);
				}
			}

			lock (_lock)
			{
				if (IsLatest(dial))
				{
					_client = client;
					return;
				}
			}
			Close(client);
		}

		private void CloseSession()
		{
			OpenVPNManagementClient client;
			lock (_lock)
			{
				client = _client;
				_client = null;
			}
			if (client != null)
				Close(client);
		}

		private void Close(OpenVPNManagementClient client)
		{
			client.HoldReceived -= OnHoldReceived;
			client.PasswordRequired -= OnPasswordRequired;
			client.AuthFailed -= OnAuthFailed;
			client.Connected -= OnConnected;
			client.Disconnected -= OnSessionEnded;
			client.Disconnect();
		}

		private void OnHoldReceived(object sender, EventArgs e)
		{
			var client = (OpenVPNManagementClient)sender;
			client.EnableState();
			client.HoldRelease();
		}

		private void OnPasswordRequired(object sender, EventArgs e) => Guard(() =>
		{
			var credentials = new CredentialsEventArgs();
			CredentialsRequired?.Invoke(this, credentials);
			((OpenVPNManagementClient)sender).Login(credentials.Credentials);
		});

		private void OnAuthFailed(object sender, EventArgs e) =>
			Error?.Invoke(this, new ConnectionErrorEventArgs("OpenVPN authentication failed."));

		private void OnConnected(object sender, EventArgs e) => Guard(() => Connected?.Invoke(this, EventArgs.Empty));

		private void OnSessionEnded(object sender, EventArgs e)
		{
			lock (_lock)
			{
				if (_client == sender)
					_client = null;
			}
			Guard(() => Disconnected?.Invoke(this, EventArgs.Empty));
		}

		private void Enqueue(Action action)
		{
			lock (_lock)
			{
				_work = _work.ContinueWith(_ => Guard(action), TaskScheduler.Default);
			}
		}

		/// <summary>
		/// Runs the action and hands any exception to Error, so none is lost on a pool thread or
		/// ends the management session.
		/// </summary>
		private void Guard(Action action)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				Logger.DefaultInstance.Write($"Dialer: {ex}", "dialer");
				Error?.Invoke(this, new ConnectionErrorEventArgs("Connection failed.", ex));
			}
		}
	}
}
