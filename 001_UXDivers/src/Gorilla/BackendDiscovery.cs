/*
 * Finds desktop servers: every BroadcastInterval a UDP probe {"type":"discover"} goes to the
 * discovery port at the address named by GORILLA_DISCOVERY_ADDRESS (default 127.0.0.1, this
 * machine); servers answer {"name":...,"address":...}. A server stays in Servers while it answers
 * within ResponseWaitInterval of a probe; a server not listed yet raises NewServerDiscovered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// <see cref="IBackendDiscovery"/> by UDP probes to one address, never a broadcast.
	/// </summary>
	public class BackendDiscovery : IBackendDiscovery
	{
		/// <summary>
		/// The environment variable naming the address the probes go to.
		/// </summary>
		public const string AddressVariable = "GORILLA_DISCOVERY_ADDRESS";

		static readonly byte[] Probe = Encoding.UTF8.GetBytes("{\"type\":\"discover\"}");

		readonly object _lock = new object();
		readonly List<KeyValuePair<DiscoveredServer, DateTime>> _servers = new List<KeyValuePair<DiscoveredServer, DateTime>>();
		UdpClient _udp;
		CancellationTokenSource _cts;

		public BackendDiscovery()
		{
			BroadcastInterval = TimeSpan.FromSeconds(1);
			ResponseWaitInterval = TimeSpan.FromSeconds(2);
		}

		public event EventHandler<ServerDiscoveredEventArgs> NewServerDiscovered;

		public TimeSpan BroadcastInterval { get; set; }

		public TimeSpan ResponseWaitInterval { get; set; }

		public bool IsDiscovering
		{
			get { return _udp != null; }
		}

		public DiscoveredServer[] Servers
		{
			get
			{
				lock (_lock)
				{
					return _servers.Select(s => s.Key).ToArray();
				}
			}
		}

		public void Start(int port)
		{
			lock (_lock)
			{
				if (_udp != null)
					return;
				var address = IPAddress.Parse(Environment.GetEnvironmentVariable(AddressVariable) ?? "127.0.0.1");
				var udp = new UdpClient(0, address.AddressFamily);
				var cts = new CancellationTokenSource();
				_udp = udp;
				_cts = cts;
				_servers.Clear();
				Task.Run(() => Probing(udp, new IPEndPoint(address, port), cts.Token));
				Task.Run(() => Listening(udp));
			}
			Logger.LogVerbose("[Discovery] Started on port {0}.", port);
		}

		public void Stop()
		{
			lock (_lock)
			{
				if (_udp == null)
					return;
				var udp = _udp;
				_udp = null;
				_cts.Cancel();
				udp.Dispose();
			}
			Logger.LogVerbose("[Discovery] Stopped.");
		}

		async Task Probing(UdpClient udp, IPEndPoint target, CancellationToken token)
		{
			while (!token.IsCancellationRequested)
			{
				try
				{
					await udp.SendAsync(Probe, Probe.Length, target).ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					if (token.IsCancellationRequested)
						return;
					Logger.LogError(ex, "[Discovery] Sending probe");
				}
				lock (_lock)
				{
					// A server that did not answer the probes of the last wait interval is gone.
					var limit = DateTime.UtcNow - BroadcastInterval - ResponseWaitInterval;
					_servers.RemoveAll(s => s.Value < limit);
				}
				try
				{
					await Task.Delay(BroadcastInterval, token).ConfigureAwait(false);
				}
				catch (OperationCanceledException)
				{
					return;
				}
			}
		}

		async Task Listening(UdpClient udp)
		{
			while (true)
			{
				UdpReceiveResult result;
				try
				{
					result = await udp.ReceiveAsync().ConfigureAwait(false);
				}
				catch (Exception ex)
				{
					// Stop disposes the socket, which ends the wait here.
					if (_udp == udp)
					{
						Logger.LogError(ex, "[Discovery] Receiving");
						continue;
					}
					return;
				}
				DiscoveredServer server;
				try
				{
					var reply = JObject.Parse(Encoding.UTF8.GetString(result.Buffer));
					server = new DiscoveredServer((string)reply["name"], new Uri((string)reply["address"], UriKind.Absolute));
				}
				catch (Exception ex)
				{
					Logger.LogError(ex, "[Discovery] Unreadable reply");
					continue;
				}
				bool isNew;
				lock (_lock)
				{
					if (_udp != udp)
						return;
					var index = _servers.FindIndex(s => s.Key.Name == server.Name && s.Key.Address == server.Address);
					isNew = index == -1;
					if (isNew)
						_servers.Add(new KeyValuePair<DiscoveredServer, DateTime>(server, DateTime.UtcNow));
					else
						_servers[index] = new KeyValuePair<DiscoveredServer, DateTime>(_servers[index].Key, DateTime.UtcNow);
				}
				if (isNew)
				{
					Logger.LogVerbose("[Discovery] Found {0} at {1}.", server.Name, server.Address);
					NewServerDiscovered?.Invoke(this, new ServerDiscoveredEventArgs(server));
				}
			}
		}
	}
}
