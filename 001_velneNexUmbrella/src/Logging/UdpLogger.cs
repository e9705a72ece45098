/*
 * Sends formatted log entries as UTF-8 UDP datagrams to port 55852 on a configurable host. The
 * enabled flag, host name and level live in a Configuration object that is saved to isolated
 * storage. Each setter updates the configuration and schedules a save on the file scheduler;
 * enabling also rebuilds the socket on the socket scheduler. Log calls are queued on the socket
 * scheduler and are dropped unless logging is enabled and a socket exists. Reading IsEnabled
 * refreshes the cached flag and, when logging is enabled, forces the Debug level.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Concurrency;
using System.Text;
using velneNex.Umbrella.Extensions;
using Microsoft.Practices.ServiceLocation;
using velneNex.Umbrella.Services.Contract.Persistence;

namespace velneNex.Umbrella.Logging
{
	public sealed class UdpLogger : ILogger
	{
		private Configuration _configuration;
		private readonly IScheduler _socketOperationScheduler;
		private readonly IScheduler _fileOperationsScheduler;
		private readonly ILoggingFormatter _formatter;

		/// <summary>
		/// Socket and endpoint are static, so every UdpLogger instance shares them and the last
		/// build wins.
		/// </summary>
		private static Socket _socket;
		private static EndPoint _endpoint;
		private bool _isEnabled;

		#region Lifecycle
		/// <summary>
		/// Loads the saved configuration and, when it is enabled, builds the socket on the socket
		/// scheduler.
		/// </summary>
		public UdpLogger(IScheduler socketOperationScheduler, IScheduler fileOperationsScheduler, ILoggingFormatter formatter)
		{
			_socketOperationScheduler = socketOperationScheduler;
			_fileOperationsScheduler = fileOperationsScheduler;
			_formatter = formatter;
			_configuration = Configuration.Load();

			Scheduler.Schedule(
				_socketOperationScheduler,
				() => BuildSocket());
		}

		private void BuildSocket()
		{
			// Reading the property refreshes _isEnabled, which WriteToSocket checks, and may reset
			// LogLevel to Debug.
			var isEnabled = IsEnabled;
			if (isEnabled)
			{
				try
				{
					BuildEndpoint();
					var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					_socket?.Close();
					_socket = socket;
				}
				catch (Exception e)
				{
					// Failures, such as an empty host rejected by DnsEndPoint, are only logged,
					// and _socket keeps its previous value, possibly null.
					this.Log().Error("Failed to start udp logging", e);
				}
			}
			else if (_socket != null)
			{
				_socket.Close();
				_socket = null;
			}
		}

		private void BuildEndpoint()
		{
			// The socket sends only to an IP end point, so the host is resolved here.
			var endpoint = new DnsEndPoint(RemoteHost, 55852);
			_endpoint = new IPEndPoint(Dns.GetHostAddresses(endpoint.Host).First(a => a.AddressFamily == AddressFamily.InterNetwork), endpoint.Port);
		}
		#endregion

		#region IsEnabled
		public bool IsEnabled
		{
			get
			{
				_isEnabled = _configuration.IsEnabled;
				if (_isEnabled)
				{
					LogLevel = LogLevel.Debug;
				}

				return _isEnabled;
			}
			set
			{
				_isEnabled = value;
				_configuration.IsEnabled = value;

				Scheduler.Schedule(
					_fileOperationsScheduler,
					TimeSpan.MinValue,
					() => _configuration.Save());

				Scheduler.Schedule(
					_socketOperationScheduler,
					() => BuildSocket());
			}
		}
		#endregion

		#region RemoteHost
		public string RemoteHost
		{
			get { return _configuration.HostName; }
			set
			{
				_configuration.HostName = value ?? string.Empty;

				Scheduler.Schedule(
					_fileOperationsScheduler,
					TimeSpan.MinValue,
					() => _configuration.Save());

				// The endpoint is rebuilt at once on the caller's thread, not on the socket
				// scheduler.
				try
				{
					BuildEndpoint();
				}
				catch (Exception e)
				{
					this.Log().Error("Failed to build udp logging endpoint", e);
				}
			}
		}
		#endregion

		#region LogLevel
		public LogLevel LogLevel
		{
			get => _configuration.LogLevel;
			set
			{
				_configuration.LogLevel = value;

				Scheduler.Schedule(
					_fileOperationsScheduler,
					TimeSpan.MinValue,
					() => _configuration.Save());

				LogManager.RefreshLogLevel();
			}
		}
		#endregion

		#region ILogger Members
		void ILogger.Log(LoggingEvent loggingEvent)
		{
			Scheduler.Schedule(
				_socketOperationScheduler,
				TimeSpan.MinValue,
				() => WriteToSocket(loggingEvent));
		}

		private void WriteToSocket(LoggingEvent loggingEvent)
		{
			if (_isEnabled && _socket != null)
			{
				var message = _formatter.Format(loggingEvent);
				var buffer = Encoding.UTF8.GetBytes(message);

				var socketEventArgs = new SocketAsyncEventArgs();
				socketEventArgs.SetBuffer(buffer, 0, buffer.Length);
				socketEventArgs.RemoteEndPoint = _endpoint;

				_socket.SendToAsync(socketEventArgs);
			}
		}
		#endregion

		private class Configuration
		{
			public bool IsEnabled { get; set; }

			public string HostName { get; set; }

			public LogLevel LogLevel { get; set; }

			private static Func<IIsolatedStorageService> _isoStore = () => ServiceLocator.Current.GetInstance<IIsolatedStorageService>();

			/// <summary>
			/// Reads the saved configuration, or gives a disabled one when none was saved.
			/// </summary>
			public static Configuration Load()
			{
				var store = _isoStore();
				if (!store.FileExists("UdpLogger.config"))
				{
					return new Configuration { HostName = string.Empty };
				}

				using (var stream = store.OpenFile("UdpLogger.config", FileMode.Open, FileAccess.Read))
				using (var reader = new BinaryReader(stream))
				{
					reader.ReadInt32(); // version
					return new Configuration
					{
						IsEnabled = reader.ReadBoolean(),
						HostName = reader.ReadString(),
						LogLevel = (LogLevel)reader.ReadInt32()
					};
				}
			}

			public void Save()
			{
				// Locking the instance keeps concurrent saves from interleaving their writes to
				// the same file.
				lock (this)
				{
					using (var stream = _isoStore().OpenFile(
								              "UdpLogger.config",
								              FileMode.Create,
								              FileAccess.Write))
					using (var writer = new BinaryWriter(stream))
					{
						// The layout is a version int, then the enabled bool, the length-prefixed
						// host string and the level as an Int32.
						writer.Write(1); // version
						writer.Write(IsEnabled);
						writer.Write(HostName);
						writer.Write((Int32)LogLevel);
					}
				}
			}
		}
	}
}
