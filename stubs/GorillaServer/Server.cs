// Stand-in of the desktop server of the XAML preview player: HTTP, WebSocket/polling sessions, discovery.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GorillaServer
{
    /// <summary>
    /// Serves a <see cref="ProjectFolder"/> on 127.0.0.1: the handshake and pushed messages over
    /// WebSocket (/ws) or HTTP polling (/poll), the target output, images, error reports and log
    /// dumps, and answers discovery probes over UDP.
    /// </summary>
    public sealed class Server : IDisposable
    {
        readonly ServerOptions _options;
        readonly TextWriter _out;
        readonly ProjectFolder _project;
        readonly HttpListener _http = new HttpListener();
        readonly CancellationTokenSource _cts = new CancellationTokenSource();
        readonly ConcurrentDictionary<string, Session> _sessions = new ConcurrentDictionary<string, Session>();
        readonly object _pushLock = new object();
        UdpClient _discovery;
        FileSystemWatcher _watcher;
        Timer _debounce;

        public Server(ServerOptions options, TextWriter output)
        {
            _options = options;
            _out = TextWriter.Synchronized(output);
            _project = new ProjectFolder(options);
        }

        public Uri Address { get; private set; }

        public void Start()
        {
            var port = _options.Port;
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Address = new Uri($"http://127.0.0.1:{port}/");
            _http.Prefixes.Add(Address.AbsoluteUri);
            _http.Start();
            Task.Run(Serve);
            _out.WriteLine("Listening on {0}", Address);
            _out.WriteLine("Serving {0}, target {1}", _project.Folder, _project.Target ?? "(none)");

            if (_options.DiscoveryPort != 0)
            {
                _discovery = new UdpClient(new IPEndPoint(IPAddress.Loopback, _options.DiscoveryPort));
                Task.Run(AnswerProbes);
                _out.WriteLine("Answering discovery on udp 127.0.0.1:{0} as '{1}'", _options.DiscoveryPort, _options.Name);
            }

            _debounce = new Timer(_ => FolderChanged());
            _watcher = new FileSystemWatcher(_project.Folder) { IncludeSubdirectories = true };
            FileSystemEventHandler changed = (s, e) => _debounce.Change(300, Timeout.Infinite);
            _watcher.Changed += changed;
            _watcher.Created += changed;
            _watcher.Deleted += changed;
            _watcher.Renamed += (s, e) => changed(s, e);
            _watcher.EnableRaisingEvents = true;
        }

        public void Dispose()
        {
            _cts.Cancel();
            _watcher?.Dispose();
            _debounce?.Dispose();
            _discovery?.Dispose();
            foreach (var session in _sessions.Values)
                session.Close();
            _http.Close();
        }

        async Task AnswerProbes()
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    var probe = await _discovery.ReceiveAsync(_cts.Token);
                    var reply = Encoding.UTF8.GetBytes(new JObject { ["name"] = _options.Name, ["address"] = Address.AbsoluteUri }.ToString(Formatting.None));
                    await _discovery.SendAsync(reply, reply.Length, probe.RemoteEndPoint);
                }
                catch (Exception ex) when (!_cts.IsCancellationRequested)
                {
                    _out.WriteLine("Discovery: {0}", ex.Message);
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// A change in the folder: targetChanged when the target is another file, then the XAML
        /// errors as issuesOccurred, or else targetUpdated with the new content.
        /// </summary>
        void FolderChanged()
        {
            lock (_pushLock)
            {
                try
                {
                    if (_project.Refresh())
                    {
                        _out.WriteLine("Target changed: {0}", _project.Target);
                        Push("targetChanged", _project.Change());
                    }
                    var errors = _project.Check();
                    if (errors.Count > 0)
                    {
                        foreach (var error in errors)
                            _out.WriteLine("Issue: {0} at {1}:{2}", error["summary"], error["position"]["line"], error["position"]["column"]);
                        Push("issuesOccurred", _project.Issues(errors));
                    }
                    else
                    {
                        _out.WriteLine("Target updated: {0}", _project.Target);
                        Push("targetUpdated", _project.Update(errors));
                    }
                }
                catch (Exception ex)
                {
                    _out.WriteLine("Reading the folder failed: {0}", ex.Message);
                }
            }
        }

        void Push(string name, JObject payload)
        {
            // The player reads every pushed payload as JSON text.
            var frame = new JObject { ["type"] = "message", ["name"] = name, ["data"] = payload.ToString(Formatting.None) };
            foreach (var session in _sessions.Values.Where(s => s.Welcomed))
                session.Send(frame);
        }

        async Task Serve()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _http.GetContextAsync();
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        async Task Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            try
            {
                if (path == "/ws" && request.IsWebSocketRequest)
                {
                    var ws = await context.AcceptWebSocketAsync(null);
                    await RunWebSocket(ws.WebSocket);
                    return;
                }
                if (path == "/poll" && request.HttpMethod == "POST")
                {
                    var session = new Session(this);
                    _sessions[session.Id] = session;
                    await Reply(response, 200, new JObject { ["id"] = session.Id }.ToString());
                    return;
                }
                if (path.StartsWith("/poll/"))
                {
                    if (!_sessions.TryGetValue(path.Substring(6), out var session))
                    {
                        await Reply(response, 404, "no such session");
                        return;
                    }
                    switch (request.HttpMethod)
                    {
                        case "GET":
                            await Reply(response, 200, (await session.Poll(_cts.Token)).ToString(Formatting.None));
                            return;
                        case "POST":
                            session.Receive(await ReadBody(request));
                            await Reply(response, 200, "");
                            return;
                        case "DELETE":
                            Drop(session);
                            await Reply(response, 200, "");
                            return;
                    }
                }
                if (path == "/api/target/output" && request.HttpMethod == "GET")
                {
                    // With no target yet the output is null and the player keeps waiting.
                    JObject payload;
                    lock (_pushLock)
                        payload = _project.Target == null ? null : _project.Combined();
                    _out.WriteLine("Target output sent: {0}", _project.Target ?? "(none)");
                    await Reply(response, 200, payload?.ToString(Formatting.None) ?? "null");
                    // The player applies only an output without errors; the errors follow as
                    // issues once it has taken the target, unless the folder was fixed meanwhile.
                    if (payload != null && ((JArray)payload["errors"]).Count > 0)
                        _ = Task.Delay(500).ContinueWith(t =>
                        {
                            lock (_pushLock)
                            {
                                var errors = _project.Check();
                                if (errors.Count > 0)
                                    Push("issuesOccurred", _project.Issues(errors));
                            }
                        });
                    return;
                }
                if (path.StartsWith("/image/") && request.HttpMethod == "GET")
                {
                    var parts = path.Substring(7).Split('/').Select(Uri.UnescapeDataString).ToArray();
                    var file = parts.Length == 4 ? _project.FindImage(parts[0], parts[1], parts[3]) : null;
                    _out.WriteLine("Image {0}: {1}", string.Join("/", parts), file == null ? "not found" : "sent");
                    if (file == null)
                    {
                        await Reply(response, 404, "no such image");
                        return;
                    }
                    response.ContentType = "image/" + Path.GetExtension(file).TrimStart('.').ToLowerInvariant();
                    var bytes = File.ReadAllBytes(file);
                    response.ContentLength64 = bytes.Length;
                    await response.OutputStream.WriteAsync(bytes);
                    response.Close();
                    return;
                }
                if (path == "/api/error" && request.HttpMethod == "POST")
                {
                    _out.WriteLine("Error report: {0}", await ReadBody(request));
                    await Reply(response, 200, "");
                    return;
                }
                if (path == "/api/log" && request.HttpMethod == "POST")
                {
                    var lines = JArray.Parse(await ReadBody(request));
                    _out.WriteLine("Log dump ({0} lines):", lines.Count);
                    foreach (var line in lines)
                        _out.WriteLine("  {0}", line);
                    await Reply(response, 200, "");
                    return;
                }
                await Reply(response, 404, "not found");
            }
            catch (Exception ex)
            {
                _out.WriteLine("{0} {1} failed: {2}", request.HttpMethod, path, ex.Message);
                try { await Reply(response, 500, ex.Message); } catch { }
            }
        }

        async Task RunWebSocket(WebSocket socket)
        {
            var session = new Session(this, socket);
            _sessions[session.Id] = session;
            var buffer = new byte[8192];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    using var text = new MemoryStream();
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await socket.ReceiveAsync(buffer, _cts.Token);
                        if (result.MessageType == WebSocketMessageType.Close)
                            return;
                        text.Write(buffer, 0, result.Count);
                    } while (!result.EndOfMessage);
                    session.Receive(Encoding.UTF8.GetString(text.ToArray()));
                }
            }
            catch (Exception ex) when (!_cts.IsCancellationRequested)
            {
                _out.WriteLine("Session {0}: {1}", session.Id, ex.Message);
            }
            catch
            {
            }
            finally
            {
                Drop(session);
            }
        }

        void Drop(Session session)
        {
            if (_sessions.TryRemove(session.Id, out _))
            {
                session.Close();
                _out.WriteLine("Player {0} disconnected", session.Id);
            }
        }

        /// <summary>
        /// One frame from a player: hello starts the handshake, assemblies ends it.
        /// </summary>
        void Handle(Session session, JObject frame)
        {
            switch ((string)frame["type"])
            {
                case "hello":
                    _out.WriteLine("Player {0} connected (protocol {1}), asking for its known assemblies", session.Id, frame["protocol"]);
                    session.Send(new JObject { ["type"] = "knownAssemblies", ["protocol"] = _options.Protocol, ["serverName"] = _options.Name, ["assemblies"] = new JArray() });
                    break;
                case "assemblies":
                    var assemblies = (JArray)frame["assemblies"];
                    var types = frame["types"] as JArray;
                    _out.WriteLine("Player {0} known assemblies ({1}):", session.Id, assemblies.Count);
                    for (int i = 0; i < assemblies.Count; i++)
                    {
                        var typeData = types != null && i < types.Count ? (string)types[i] : null;
                        _out.WriteLine("  {0} {1} ({2} chars of type data)", assemblies[i]["name"], assemblies[i]["version"]?["version"], typeData?.Length ?? 0);
                    }
                    _project.PlayerAssemblies = assemblies.Select(a => (string)a["name"]).ToArray();
                    session.Welcomed = true;
                    session.Send(new JObject { ["type"] = "welcome" });
                    break;
                case "message":
                    _out.WriteLine("Player {0} message {1}: {2}", session.Id, frame["name"], frame["data"]?.ToString(Formatting.None));
                    break;
            }
        }

        static async Task<string> ReadBody(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }

        static async Task Reply(HttpListenerResponse response, int status, string body)
        {
            response.StatusCode = status;
            response.ContentType = "application/json";
            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentLength64 = bytes.Length;
            await response.OutputStream.WriteAsync(bytes);
            response.Close();
        }

        /// <summary>
        /// A connected player, over a WebSocket or polling (frames queued until the next poll).
        /// </summary>
        class Session
        {
            readonly Server _server;
            readonly WebSocket _socket;
            readonly SemaphoreSlim _sending = new SemaphoreSlim(1);
            readonly ConcurrentQueue<JObject> _queue = new ConcurrentQueue<JObject>();
            readonly SemaphoreSlim _queued = new SemaphoreSlim(0);

            public Session(Server server, WebSocket socket = null)
            {
                _server = server;
                _socket = socket;
                Id = Guid.NewGuid().ToString("N");
            }

            public string Id { get; }

            public bool Welcomed { get; set; }

            public void Receive(string text)
            {
                _server.Handle(this, JObject.Parse(text));
            }

            public async void Send(JObject frame)
            {
                if (_socket == null)
                {
                    _queue.Enqueue(frame);
                    _queued.Release();
                    return;
                }
                await _sending.WaitAsync();
                try
                {
                    await _socket.SendAsync(Encoding.UTF8.GetBytes(frame.ToString(Formatting.None)), WebSocketMessageType.Text, true, CancellationToken.None);
                }
                catch (Exception ex)
                {
                    _server._out.WriteLine("Session {0}: sending failed: {1}", Id, ex.Message);
                }
                finally
                {
                    _sending.Release();
                }
            }

            /// <summary>
            /// Waits up to 15 s for frames, then gives all that are queued.
            /// </summary>
            public async Task<JArray> Poll(CancellationToken token)
            {
                var frames = new JArray();
                if (await _queued.WaitAsync(TimeSpan.FromSeconds(15), token))
                {
                    _queue.TryDequeue(out var first);
                    frames.Add(first);
                    while (_queued.Wait(0) && _queue.TryDequeue(out var next))
                        frames.Add(next);
                }
                return frames;
            }

            public void Close()
            {
                if (_socket != null && _socket.State == WebSocketState.Open)
                    _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
            }
        }
    }
}
