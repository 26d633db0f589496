/*
 * The link to the desktop server. Connect tries the transports in the order given (WebSocket
 * first when none is forced), then runs the handshake: the player says hello with its protocol
 * version, the server answers with its version and the assemblies it already knows, the player
 * answers with its assembly metadata and the server welcomes it. Every frame is one JSON object
 * with a "type"; named messages travel as {"type":"message","name":...,"data":...}. Requests
 * (Get, ReportError, DumpLog) go over plain HTTP to the same address.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// <see cref="IBackend"/> over WebSockets or HTTP polling, with JSON frames.
	/// </summary>
	public class Backend : IBackend
	{
		/// <summary>
		/// The protocol version the player speaks; a server announcing another one is incompatible.
		/// </summary>
		public const string ProtocolVersion = "1.0";

		/// <summary>
		/// Guards _status, _session, _server, _channel and _cts together; events are raised outside
		/// the lock.
		/// </summary>
		readonly object _lock = new object();
		/// <summary>
		/// Maps a message name to its handler; a later On for the same name replaces the earlier
		/// one. It has its own lock because Process reads it from the receive loop.
		/// </summary>
		readonly Dictionary<string, Func<JToken, Task>> _handlers = new Dictionary<string, Func<JToken, Task>>();
		readonly HttpClient _http = new HttpClient();
		BackendStatus _status = BackendStatus.Disconnected;
		Uri _server;
		IChannel _channel;
		CancellationTokenSource _cts;
		/// <summary>
		/// Incremented by each Connect. Run, Close and SetStatus compare the session they captured
		/// with it, so work left over from an older connection cannot change the state of a newer
		/// one.
		/// </summary>
		int _session;

		public event EventHandler<BackendStatusChangedEventArgs> StatusChanged;
		public event EventHandler<BackendErrorEventArgs> ErrorOccurred;
		public event EventHandler<BackendKnownAssembliesEventArgs> KnownAssembliesRequested;
		public event EventHandler<IncompatibleServerEventArgs> IncompatibleServer;

		public BackendStatus Status
		{
			get { return _status; }
		}

		/// <summary>
		/// Returns at once; the transports are tried and the handshake runs on a background task. A
		/// call made while not Disconnected is ignored, so at most one session runs.
		/// </summary>
		public void Connect(Uri serverAddres, string[] transports, bool userRequested)
		{
			int session;
			CancellationTokenSource cts;
			lock (_lock)
			{
				if (_status != BackendStatus.Disconnected)
					return;
				_server = serverAddres;
				session = ++_session;
				cts = _cts = new CancellationTokenSource();
				_status = BackendStatus.Connecting;
			}
			// Raised outside the lock and before Run is started, so the statuses Run raises come
			// after Connecting.
			Raise(BackendStatus.Disconnected, BackendStatus.Connecting, userRequested);
			// Null or an empty array tries WebSockets and then Polling; an array holding only
			// Config.Polling tries polling alone.
			var order = transports == null || transports.Length == 0 ? new[] { Config.WebSockets, Config.Polling } : transports;
			Task.Run(() => Run(session, serverAddres, order, userRequested, cts.Token));
		}

		/// <summary>
		/// Ends the current session whether it is Connecting, Handshake or Connected; Close ignores
		/// it if that session has already ended.
		/// </summary>
		public void Disconnect(bool userRequested)
		{
			int session;
			lock (_lock)
			{
				if (_status == BackendStatus.Disconnected)
					return;
				session = _session;
			}
			Close(session, userRequested, null);
		}

		public void On<TData>(string messageName, Func<TData, Task> handler)
		{
			lock (_handlers)
			{
				// The stored delegate wraps the conversion, so the frame's data is converted to
				// TData only when a message arrives.
				_handlers[messageName] = data => handler(Convert<TData>(data));
			}
		}

		public void Emit<TData>(string message, TData data)
		{
			// Null data is sent as JSON null. The send is not awaited, and its failures go to
			// Forget tagged with the message name.
			var frame = new JObject { ["type"] = "message", ["name"] = message, ["data"] = data == null ? JValue.CreateNull() : JToken.FromObject(data) };
			Send(frame).Forget("Emit " + message);
		}

		public async Task<TData> Get<TData>(string path)
		{
			// Resolved against the last server given to Connect; a path starting with "/" replaces
			// the server's own path.
			var json = await _http.GetStringAsync(new Uri(_server, path)).ConfigureAwait(false);
			return JsonConvert.DeserializeObject<TData>(json);
		}

		public Task<bool> ReportError(string jsonReport)
		{
			return Post("/api/error", jsonReport);
		}

		public Task<bool> DumpLog(List<string> log)
		{
			return Post("/api/log", JsonConvert.SerializeObject(log));
		}

		/// <summary>
		/// Request errors are logged and turned into false, so callers only see success or failure.
		/// </summary>
		async Task<bool> Post(string path, string json)
		{
			try
			{
				var response = await _http.PostAsync(new Uri(_server, path), new StringContent(json, Encoding.UTF8, "application/json")).ConfigureAwait(false);
				return response.IsSuccessStatusCode;
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "[Backend] Request " + path);
				return false;
			}
		}

		/// <summary>
		/// Example: for a string handler, data {"a":1} becomes the text {"a":1}, JSON null becomes
		/// null, and a JSON string passes through as its value; other types use ToObject.
		/// </summary>
		static TData Convert<TData>(JToken data)
		{
			// String handlers get the data as JSON text when it is not already a string.
			if (typeof(TData) == typeof(string) && data.Type != JTokenType.String)
				return (TData)(object)(data.Type == JTokenType.Null ? null : data.ToString(Formatting.None));
			return data.ToObject<TData>();
		}

		async Task Run(int session, Uri server, string[] transports, bool userRequested, CancellationToken token)
		{
			IChannel channel = null;
			Exception error = null;
			// The first transport whose Open succeeds is used. A failed channel is closed and the
			// next transport is tried, keeping the last error to report if all of them fail.
			foreach (var transport in transports)
			{
				try
				{
					Logger.LogVerbose("[Backend] Connecting to {0} over {1}.", server, transport);
					channel = transport == Config.Polling ? (IChannel)new PollingChannel(server, _http) : new WebSocketChannel(server);
					await channel.Open(token).ConfigureAwait(false);
					break;
				}
				catch (Exception ex)
				{
					channel?.Close();
					channel = null;
					error = ex;
					// A Disconnect during Open cancels the token; Close has already run for this
					// session, so Run ends quietly.
					if (token.IsCancellationRequested)
						return;
					Logger.LogError(ex, "[Backend] Connecting over " + transport);
				}
			}
			if (channel == null)
			{
				// Close raises Disconnected and then ErrorOccurred with this error.
				Close(session, false, error ?? new InvalidOperationException("No transport to connect"));
				return;
			}
			lock (_lock)
			{
				// Disconnect or a newer Connect may have ended this session while the channel was
				// opening; the new channel is then closed instead of stored.
				if (session != _session || _status == BackendStatus.Disconnected)
				{
					channel.Close();
					return;
				}
				_channel = channel;
			}
			// The status is Handshake before hello is sent, so it stays Handshake until the
			// server's welcome arrives.
			SetStatus(session, BackendStatus.Handshake, userRequested);
			try
			{
				// The hello starts the exchange; the server's knownAssemblies and welcome frames
				// are then handled by Process as they arrive.
				await channel.Send(new JObject { ["type"] = "hello", ["protocol"] = ProtocolVersion }.ToString(Formatting.None)).ConfigureAwait(false);
				string text;
				while ((text = await channel.Receive(token).ConfigureAwait(false)) != null)
				{
					// Frames are handled one at a time: a message handler is awaited before the
					// next frame is read. Text that is not valid JSON throws and ends the session
					// with that error.
					await Process(session, JObject.Parse(text), userRequested).ConfigureAwait(false);
				}
				// Receive returned null because the server ended the session, which closes it with
				// no error.
				Close(session, false, null);
			}
			catch (Exception ex) when (!token.IsCancellationRequested)
			{
				Logger.LogError(ex, "[Backend] Receiving");
				Close(session, false, ex);
			}
			catch (Exception)
			{
				// An exception after cancellation comes from Disconnect stopping the receive, so
				// the session closes without an error; Close ignores the call if the session has
				// already ended.
				Close(session, false, null);
			}
		}

		async Task Process(int session, JObject frame, bool userRequested)
		{
			switch ((string)frame["type"])
			{
				case "knownAssemblies":
					// A missing protocol reads as null, which differs from ProtocolVersion and so
					// counts as incompatible.
					var version = (string)frame["protocol"];
					if (version != ProtocolVersion)
					{
						Logger.LogVerbose("[Backend] Server protocol {0} is not {1}.", version, ProtocolVersion);
						IncompatibleServer?.Invoke(this, IncompatibleServerEventArgs.GetIncompatibleVersion(version, (string)frame["serverName"]));
						Disconnect(false);
						return;
					}
					var assemblies = frame["assemblies"]?.ToObject<GAssemblySupport[]>();
					// The server's list goes to the handlers together with a reply callback. What
					// the callback is given is sent back as an "assemblies" frame, with null lists
					// sent as empty arrays.
					KnownAssembliesRequested?.Invoke(this, new BackendKnownAssembliesEventArgs(assemblies, (a, t) =>
						Send(new JObject { ["type"] = "assemblies", ["assemblies"] = a == null ? new JArray() : JArray.FromObject(a), ["types"] = t == null ? new JArray() : JArray.FromObject(t) }).Forget("Known assemblies response")));
					break;
				case "welcome":
					// Only welcome makes the link Connected.
					SetStatus(session, BackendStatus.Connected, userRequested);
					break;
				case "error":
					// An error frame from the server is reported as a protocol incompatibility and
					// ends the session.
					IncompatibleServer?.Invoke(this, IncompatibleServerEventArgs.GetProtocolIncompatible((string)frame["message"]));
					Disconnect(false);
					break;
				case "message":
					Func<JToken, Task> handler;
					lock (_handlers)
					{
						// An unknown name leaves handler null, so the message is ignored; frame
						// types the switch does not list are ignored too.
						_handlers.TryGetValue((string)frame["name"], out handler);
					}
					// A missing data field is passed as JSON null, so a handler always gets a
					// token.
					if (handler != null)
						await handler(frame["data"] ?? JValue.CreateNull()).ConfigureAwait(false);
					break;
			}
		}

		async Task Send(JObject frame)
		{
			// Read once into a local. Close on another thread may clear _channel, and a frame sent
			// after that point is dropped here.
			var channel = _channel;
			if (channel == null)
			{
				Logger.LogVerbose("[Backend] Not connected, frame {0} dropped.", (string)frame["type"]);
				return;
			}
			await channel.Send(frame.ToString(Formatting.None)).ConfigureAwait(false);
		}

		/// <summary>
		/// Ends a session once: the close is sent before the token aborts the socket, and the error
		/// (if any) is raised after the Disconnected status, to the handlers of the session, so the
		/// connection page that status brings up hears of it.
		/// </summary>
		void Close(int session, bool userRequested, Exception error)
		{
			IChannel channel;
			CancellationTokenSource cts;
			BackendStatus old;
			lock (_lock)
			{
				// The session check lets Close run once per session: later calls, and calls from
				// an older session, return here.
				if (session != _session || _status == BackendStatus.Disconnected)
					return;
				channel = _channel;
				_channel = null;
				cts = _cts;
				old = _status;
				_status = BackendStatus.Disconnected;
			}
			// The channel is closed before the token is cancelled, so a WebSocket that is still
			// Open gets a close frame instead of being aborted.
			channel?.Close();
			cts.Cancel();
			// Taken before Disconnected is raised, so the handlers registered at that moment hear
			// of the error even if a status handler changes the subscriptions.
			var errorOccurred = ErrorOccurred;
			Raise(old, BackendStatus.Disconnected, userRequested);
			if (error != null)
			{
				var socket = FindSocketError(error);
				// HostNotFound, NoData and TryAgain mark a failure to resolve the name;
				// ConnectionRefused is reported separately.
				var resolution = socket == SocketError.HostNotFound || socket == SocketError.NoData || socket == SocketError.TryAgain;
				errorOccurred?.Invoke(this, new BackendErrorEventArgs(error, socket == SocketError.ConnectionRefused, resolution));
			}
		}

		static SocketError? FindSocketError(Exception error)
		{
			// Walks the inner exceptions because the socket error may be wrapped, and returns the
			// first SocketException's code.
			for (var ex = error; ex != null; ex = ex.InnerException)
			{
				if (ex is SocketException socketException)
					return socketException.SocketErrorCode;
			}
			return null;
		}

		void SetStatus(int session, BackendStatus status, bool userRequested)
		{
			BackendStatus old;
			lock (_lock)
			{
				// Ignored for an older session, for a repeated status, or once Disconnected, so a
				// late welcome cannot bring a closed session back.
				if (session != _session || _status == status || _status == BackendStatus.Disconnected)
					return;
				old = _status;
				_status = status;
			}
			Raise(old, status, userRequested);
		}

		void Raise(BackendStatus old, BackendStatus status, bool userRequested)
		{
			Logger.LogVerbose("[Backend] Status {0} -> {1}.", old, status);
			StatusChanged?.Invoke(this, new BackendStatusChangedEventArgs(old, status, userRequested));
		}

		/// <summary>
		/// A text frame transport; Receive gives null when the server ends the session.
		/// </summary>
		interface IChannel
		{
			Task Open(CancellationToken token);
			Task Send(string text);
			Task<string> Receive(CancellationToken token);
			void Close();
		}

		class WebSocketChannel : IChannel
		{
			readonly ClientWebSocket _socket = new ClientWebSocket();
			/// <summary>
			/// Lets only one SendAsync run at a time, because ClientWebSocket allows a single send
			/// in progress.
			/// </summary>
			readonly SemaphoreSlim _sending = new SemaphoreSlim(1);
			readonly Uri _address;

			public WebSocketChannel(Uri server)
			{
				var builder = new UriBuilder(new Uri(server, "/ws")) { Scheme = server.Scheme == "https" ? "wss" : "ws" };
				_address = builder.Uri;
			}

			public Task Open(CancellationToken token)
			{
				return _socket.ConnectAsync(_address, token);
			}

			public async Task Send(string text)
			{
				await _sending.WaitAsync().ConfigureAwait(false);
				try
				{
					await _socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).ConfigureAwait(false);
				}
				finally
				{
					_sending.Release();
				}
			}

			public async Task<string> Receive(CancellationToken token)
			{
				// A message larger than the buffer arrives in several parts. They are joined until
				// EndOfMessage and decoded as UTF-8 in one go, so a character split across parts
				// still decodes.
				var buffer = new byte[8192];
				using (var text = new MemoryStream())
				{
					WebSocketReceiveResult result;
					do
					{
						result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
						// A close frame from the server ends the session as null.
						if (result.MessageType == WebSocketMessageType.Close)
							return null;
						text.Write(buffer, 0, result.Count);
					} while (!result.EndOfMessage);
					return Encoding.UTF8.GetString(text.ToArray());
				}
			}

			public void Close()
			{
				// An open socket gets a normal close handshake that is not awaited; a socket in
				// any other state is aborted.
				if (_socket.State == WebSocketState.Open)
					_socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).Forget("Closing web socket");
				else
					_socket.Abort();
			}
		}

		/// <summary>
		/// HTTP polling: POST /poll opens a session, GET /poll/{id} waits for the server's frames
		/// (a JSON array, null when the session is gone), POST /poll/{id} sends one frame.
		/// </summary>
		class PollingChannel : IChannel
		{
			readonly Uri _server;
			readonly HttpClient _http;
			/// <summary>
			/// Frames from one poll response, waiting to be handed out one per Receive.
			/// </summary>
			readonly Queue<string> _received = new Queue<string>();
			Uri _session;

			public PollingChannel(Uri server, HttpClient http)
			{
				_server = server;
				_http = http;
			}

			public async Task Open(CancellationToken token)
			{
				var response = await _http.PostAsync(new Uri(_server, "/poll"), new StringContent(""), token).ConfigureAwait(false);
				response.EnsureSuccessStatusCode();
				// Example: a response of {"id":"abc"} sends every later request to /poll/abc.
				var id = (string)JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false))["id"];
				_session = new Uri(_server, "/poll/" + id);
			}

			public async Task Send(string text)
			{
				var response = await _http.PostAsync(_session, new StringContent(text, Encoding.UTF8, "application/json")).ConfigureAwait(false);
				response.EnsureSuccessStatusCode();
			}

			public async Task<string> Receive(CancellationToken token)
			{
				// Polls until at least one frame is queued, so an empty array polls again. A
				// non-success status means the session is gone and gives null.
				while (_received.Count == 0)
				{
					var response = await _http.GetAsync(_session, token).ConfigureAwait(false);
					if (!response.IsSuccessStatusCode)
						return null;
					foreach (var frame in JArray.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false)))
						_received.Enqueue(frame.ToString(Formatting.None));
				}
				return _received.Dequeue();
			}

			public void Close()
			{
				// A session is deleted only if Open created one; the DELETE is not awaited.
				if (_session != null)
					_http.DeleteAsync(_session).Forget("Closing polling session");
			}
		}
	}
}
