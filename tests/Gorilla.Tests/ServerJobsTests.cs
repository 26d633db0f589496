using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FormsHost;
using GorillaServer;
using UXDivers.Gorilla;
using Xunit;

namespace Gorilla.Tests
{
    /// <summary>
    /// Jobs that need the desktop server: the player as its start wires it, against the server
    /// stand-in serving a folder made here, on a free loopback port.
    /// </summary>
    public class ServerJobsTests : IDisposable
    {
        const string Page = @"<?xml version=""1.0"" encoding=""utf-8"" ?>
<ContentPage xmlns=""http://xamarin.com/schemas/2014/forms"" Title=""Preview"">
    <StackLayout>
        <Label Text=""Hello preview"" />
    </StackLayout>
</ContentPage>";

        readonly string _folder = NewFolder("gorilla-project-");
        readonly StringWriter _serverOutput = new StringWriter();
        Server _server;

        public void Dispose()
        {
            Coordinator.Instance?.Disconnect(true);
            _server?.Dispose();
        }

        static string NewFolder(string prefix)
        {
            var folder = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static int FreeUdpPort()
        {
            using (var udp = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
                return ((System.Net.IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        Server StartServer(params string[] args)
        {
            var all = new string[args.Length + 1];
            all[0] = _folder;
            args.CopyTo(all, 1);
            var options = ServerOptions.Parse(all);
            options.Port = 0;
            if (Array.IndexOf(args, "--discovery-port") < 0)
                options.DiscoveryPort = 0;
            _server = new Server(options, _serverOutput);
            _server.Start();
            return _server;
        }

        string Address => _server.Address.Authority;

        static Screen StartPlayer(params string[] args)
        {
            return Player.Program.Start(args, NewFolder("gorilla-appdata-"));
        }

        static Screen StartPlayerIn(string appData, params string[] args)
        {
            return Player.Program.Start(args, appData);
        }

        static string WaitFor(Screen screen, Func<string, bool> done, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            var text = screen.Text;
            while (!done(text) && watch.ElapsedMilliseconds < timeoutMs)
                text = screen.Do("wait 200");
            return text;
        }

        static string WaitFor(Screen screen, string expected, int timeoutMs = 20000)
        {
            return WaitFor(screen, t => t.Contains(expected), timeoutMs);
        }

        string WaitForServer(string expected, int timeoutMs = 20000)
        {
            var watch = Stopwatch.StartNew();
            while (!_serverOutput.ToString().Contains(expected) && watch.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(100);
            return _serverOutput.ToString();
        }

        // G3: an address typed on the connection page connects and shows the target; the next
        // start connects to the remembered address by itself.
        [Fact]
        public void TypedAddressConnectsAndIsRememberedForTheNextStart()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page);
            StartServer();
            var appData = NewFolder("gorilla-appdata-");
            var screen = StartPlayerIn(appData);

            screen.Do("type Server address (host:port) " + Address);
            screen.Do("tap Connect");
            Assert.Contains("Hello preview", WaitFor(screen, "Hello preview"));

            Coordinator.Instance.Disconnect(true);
            WaitFor(screen, "Connect");
            var again = StartPlayerIn(appData, "--auto-connect");
            Assert.Contains("Hello preview", WaitFor(again, "Hello preview"));
        }

        // G2: servers answering the discovery probe are listed; a listed one connects when
        // picked (G3).
        [Fact]
        public void DiscoveredServerIsListedAndConnectsWhenPicked()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page);
            var port = FreeUdpPort().ToString();
            StartServer("--name", "Desk", "--discovery-port", port);
            var screen = StartPlayer("--discover", "--port", port);

            Assert.Contains("\"Desk\" \"" + Address + "\"", WaitFor(screen, "Desk"));
            screen.Do("tap Desk");
            Assert.Contains("Hello preview", WaitFor(screen, "Hello preview"));
        }

        // G2: with a target server name, the player connects to the server of that name alone.
        [Fact]
        public void DiscoveryConnectsToTheTargetServerByName()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page);
            var port = FreeUdpPort().ToString();
            StartServer("--name", "Desk", "--discovery-port", port);
            var screen = StartPlayer("--discover", "Desk", "--port", port);

            Assert.Contains("Hello preview", WaitFor(screen, "Hello preview"));
        }
    }
}
