using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FormsHost;
using GorillaServer;
using UXDivers.Gorilla;
using Xamarin.Forms;
using Xunit;
using static Gorilla.Tests.PlayerStart;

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
        // The server writes from its threads; reads take the same lock as its writes.
        readonly StringWriter _serverLog = new StringWriter();
        readonly TextWriter _serverOutput;
        Server _server;

        public ServerJobsTests()
        {
            _serverOutput = TextWriter.Synchronized(_serverLog);
        }

        string ServerOutput
        {
            get { lock (_serverOutput) return _serverLog.ToString(); }
        }

        public void Dispose()
        {
            Coordinator.Instance?.Disconnect(true);
            _server?.Dispose();
        }

        static int FreeUdpPort()
        {
            using (var udp = new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 0)))
                return ((System.Net.IPEndPoint)udp.Client.LocalEndPoint).Port;
        }

        Server StartServer(params string[] args)
        {
            // Arguments given here come later, so they win over these.
            var options = ServerOptions.Parse(new[] { _folder, "--port", "0", "--discovery-port", "0" }.Concat(args).ToArray());
            _server = new Server(options, _serverOutput);
            _server.Start();
            return _server;
        }

        string Address => _server.Address.Authority;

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
            while (!ServerOutput.Contains(expected) && watch.ElapsedMilliseconds < timeoutMs)
                Thread.Sleep(100);
            return ServerOutput;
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

        // G2: servers answering the probe on the --port of the start are listed, from the UI thread,
        // when the user searches; a listed one connects when picked (G3).
        [Fact]
        public void DiscoveredServerIsListedAndConnectsWhenPicked()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page);
            var port = FreeUdpPort().ToString();
            StartServer("--name", "Desk", "--discovery-port", port);
            var screen = StartPlayer("--port", port);
            var offUi = false;
            var list = ((ConnectPageViewModel)((NavigationPage)screen.App.MainPage).CurrentPage.BindingContext).DiscoveredServers;
            list.CollectionChanged += (sender, e) => offUi |= !Host.IsUiThread;

            screen.Do("tap Search for servers");
            Assert.Contains("\"Desk\" \"" + Address + "\"", WaitFor(screen, "Desk"));
            Assert.False(offUi);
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

        // G4: a refused address shows the failure on the connection page until OK.
        [Fact]
        public void RefusedAddressShowsTheFailureUntilOk()
        {
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            var port = ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            var screen = StartPlayer("127.0.0.1:" + port);

            Assert.Contains("Could not connect to server", WaitFor(screen, "Could not connect to server"));
            Assert.DoesNotContain("Could not connect", screen.Do("tap OK"));
        }

        // G4: a typed address that is no address shows the failure on the connection page.
        [Fact]
        public void MalformedTypedAddressShowsTheFailure()
        {
            var screen = StartPlayer();
            screen.Do("type Server address (host:port) 127.0.0.1:abc");

            Assert.Contains("Network address \"127.0.0.1:abc\" could not be resolved", screen.Do("tap Connect"));
        }

        // G4: a server announcing another protocol version is reported as incompatible.
        [Fact]
        public void ServerOfAnotherProtocolVersionIsIncompatible()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page);
            StartServer("--protocol", "9.9");
            var screen = StartPlayer(Address);

            Assert.Contains("Incompatible server version 9.9 (GorillaServer)", WaitFor(screen, "Incompatible"));
            Assert.Equal(BackendStatus.Disconnected, Coordinator.Instance.CommunicationStatus);
        }

        // G4: a connection that does not get through can be cancelled, and the cancel is no error.
        [Fact]
        public void ConnectionInProgressIsCancelled()
        {
            var silent = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var screen = StartPlayer("127.0.0.1:" + ((System.Net.IPEndPoint)silent.LocalEndpoint).Port);
                Assert.Contains("Connecting to server", WaitFor(screen, "Cancel"));
                LogToMemory.Start();

                var text = screen.Do("tap Cancel");
                Assert.DoesNotContain("Connecting to server", text);
                Assert.Equal(BackendStatus.Disconnected, Coordinator.Instance.CommunicationStatus);
                screen.Do("wait 500");
                Assert.DoesNotContain(LogToMemory.Entries, e => e.Contains("[Error]"));
            }
            finally
            {
                LogToMemory.Stop();
                LogToMemory.Clear();
                silent.Stop();
            }
        }

        // G4: connected to a server that has no target yet, the connection page offers Disconnect,
        // which closes the link with the close handshake.
        [Fact]
        public void ConnectedPageDisconnects()
        {
            StartServer();
            var screen = StartPlayer(Address);

            WaitFor(screen, "Disconnect");
            var text = screen.Do("tap Disconnect");
            Assert.DoesNotContain("Disconnect", text);
            Assert.Contains("Connect", text);
            Assert.Equal(BackendStatus.Disconnected, Coordinator.Instance.CommunicationStatus);
            Assert.DoesNotContain("close handshake", WaitForServer("disconnected"));
        }

        // G4: a server that goes away while a page is shown brings back the connection page with
        // the communication error.
        [Fact]
        public void ServerGoneAwayShowsTheErrorOnTheConnectionPage()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page);
            StartServer();
            var screen = StartPlayer(Address);
            WaitFor(screen, "Hello preview");

            _server.Dispose();
            var text = WaitFor(screen, "communicating with server");
            Assert.StartsWith("== NavigationPage > ConnectPage", text);
            Assert.Contains("An error occurred communicating with server", text);
        }

        // G5: the handshake answers the server's known-assemblies request with the player's
        // assemblies, Forms first with its types.
        [Fact]
        public void HandshakeSendsTheAssemblyMetadataToTheServer()
        {
            StartServer();
            var screen = StartPlayer(Address);

            WaitFor(screen, "Disconnect");
            var output = WaitForServer("chars of type data");
            Assert.Matches(@"known assemblies \(2\):\s+Xamarin.Forms.Core [0-9.]+ \([1-9][0-9]* chars of type data\)", output);
        }

        // G6: the target page is built with its App.xaml resources and sample data, wrapped in a
        // NavigationPage when the options ask, and shown again when its file changes.
        [Fact]
        public void TargetIsShownWithResourcesAndSampleDataAndAgainWhenChanged()
        {
            File.WriteAllText(Path.Combine(_folder, "App.xaml"), @"<ResourceDictionary xmlns=""http://xamarin.com/schemas/2014/forms"" xmlns:x=""http://schemas.microsoft.com/winfx/2009/xaml"">
    <x:String x:Key=""Caption"">From App.xaml</x:String>
</ResourceDictionary>");
            File.WriteAllText(Path.Combine(_folder, "Main.json"), @"{ ""bindingContext"": { ""Greeting"": ""Hello sample data"" } }");
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page.Replace(@"<Label Text=""Hello preview"" />", @"<Label Text=""{StaticResource Caption}"" /><Label Text=""{Binding Greeting}"" />"));
            StartServer("--navigation-page");
            var screen = StartPlayer(Address);

            var text = WaitFor(screen, "Hello sample data");
            Assert.Contains("NavigationPage > ContentPage \"Preview\"", text);
            Assert.Contains("Label \"From App.xaml\"", text);
            Assert.Contains("Label \"Hello sample data\"", text);

            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page.Replace("Hello preview", "Changed page"));
            Assert.Contains("Label \"Changed page\"", WaitFor(screen, "Changed page"));
        }

        // G6: a target file that is not there is shown as the player's empty page.
        [Fact]
        public void MissingTargetIsShownAsTheEmptyPage()
        {
            StartServer("--target", "Missing.xaml");
            var screen = StartPlayer(Address);

            Assert.StartsWith("== ContentPage ==", WaitFor(screen, t => t.StartsWith("== ContentPage ==") || t.Contains("ErrorPage")));
        }

        // G7: with the client mappings in the server's options, an object of a mapped type is
        // shown as the type it maps to, keeping its properties. G15: the SDK is recommended after
        // the page, for the assembly of its namespace that the player does not have.
        [Fact]
        public void MappedTypeIsShownAsTheTypeItMapsToAndTheSdkIsRecommended()
        {
            var mappings = Path.Combine(NewFolder("gorilla-mappings-"), "mappings.json");
            File.WriteAllText(mappings, @"{ ""Demo.Badge, Demo"": ""Xamarin.Forms.Button, Xamarin.Forms.Core"" }");
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page.Replace(@"<Label Text=""Hello preview"" />", @"<demo:Badge Text=""Mapped badge"" />").Replace(@"Title=""Preview""", @"xmlns:demo=""clr-namespace:Demo;assembly=Demo"" Title=""Preview"""));
            StartServer("--mappings", mappings);
            var screen = StartPlayer(Address);

            var text = WaitFor(screen, "[alert]");
            Assert.Contains("Button \"Mapped badge\"", text);
            Assert.Contains("[alert] Gorilla SDK: The page uses assemblies the player cannot load (Demo)", text);
        }

        // G8: the server's issues for a broken XAML file show on the status page with the file
        // and position; once the file is mended the page is shown again.
        [Fact]
        public void BrokenXamlShowsItsIssuesUntilMended()
        {
            var file = Path.Combine(_folder, "Main.xaml");
            File.WriteAllText(file, Page);
            StartServer();
            var screen = StartPlayer(Address);
            WaitFor(screen, "Hello preview");

            File.WriteAllText(file, Page.Replace("</StackLayout>", ""));
            var text = WaitFor(screen, "(Main.xaml)");
            Assert.Contains("does not match the end tag of 'ContentPage'. Line 6, position 3. (Main.xaml)\" \"Error\"", text);

            File.WriteAllText(file, Page.Replace("Hello preview", "Mended page"));
            Assert.Contains("Label \"Mended page\"", WaitFor(screen, "Mended page"));
        }

        // G8: the server's warnings show on the status page: a resource key the page does not
        // define always, a key that a language .resx lacks (a general issue) once the settings
        // switch "Show general issues" is on.
        [Fact]
        public void WarningsShowOnTheStatusPageAndGeneralOnesWithTheSwitch()
        {
            const string resx = @"<root><data name=""Welcome""><value>Welcome</value></data>{0}</root>";
            File.WriteAllText(Path.Combine(_folder, "Strings.resx"), string.Format(resx, @"<data name=""Bye""><value>Bye</value></data>"));
            File.WriteAllText(Path.Combine(_folder, "Strings.es.resx"), string.Format(resx, ""));
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page.Replace(@"<Label Text=""Hello preview"" />", @"<Label Text=""Hello preview"" TextColor=""{DynamicResource Accent}"" />"));
            StartServer();
            var screen = StartPlayer(Address);
            WaitFor(screen, "Hello preview");

            screen.Do("tap Menu");
            var text = screen.Do("answer Status");
            Assert.Contains("Label \"Error: 0  Validation: 1\"", text);
            Assert.Contains("TextCell \"XAML: no resource of key 'Accent' in the page or App.xaml (Main.xaml)\" \"Validation\"", text);
            screen.Do("tap Back");
            screen.Do("tap Menu");
            var settings = screen.Do("answer Settings");
            screen.Do("tap " + System.Text.RegularExpressions.Regex.Matches(settings, @"\[(\d+)\] Switch").Last().Groups[1].Value);
            screen.Do("tap Back");
            screen.Do("tap Menu");
            Assert.Contains("TextCell \"Resx: Strings.es.resx lacks the key 'Bye' of Strings.resx\" \"Validation\"", screen.Do("answer Status"));
        }

        // G8: the player's own issues show their details: sample data that is not JSON, and a
        // root element of a namespace that names no assembly.
        [Fact]
        public void PlayerIssuesShowTheirDetails()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.json"), @"{ ""bindingContext"": ");
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), @"<foo:Page xmlns:foo=""http://example.com/ns"" />");
            StartServer();
            var screen = StartPlayer(Address);

            var text = WaitFor(screen, "Error: 2");
            Assert.Contains("Error deserializing sample data exported from Visual Studio (Unexpected end", text);
            Assert.Contains("Root element 'foo:Page' does not have assembly", text);
        }

        // G9: an exception while showing the built page brings the error page, and the error is
        // reported to the server.
        [Fact]
        public void ExceptionShowingThePageShowsTheErrorPageAndIsReported()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), @"<FlyoutPage xmlns=""http://xamarin.com/schemas/2014/forms"" Title=""No detail"" />");
            StartServer();
            var screen = StartPlayer(Address);

            var text = WaitFor(screen, "ErrorPage");
            Assert.Contains("rendering preview for type: \"Xamarin.Forms.FlyoutPage\"", text);
            Assert.Contains("Flyout and Detail must be set", text);
            Assert.Contains("Flyout and Detail must be set", WaitForServer("Error report"));
        }

        // G11: the log kept in memory is uploaded to the server from the log viewer.
        [Fact]
        public void LogIsUploadedToTheServer()
        {
            var stored = Preferences.LogToMemory;
            try
            {
                File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page);
                StartServer();
                var screen = StartPlayer(Address);
                WaitFor(screen, "Hello preview");
                screen.Do("tap Menu");
                var settings = screen.Do("answer Settings");
                if (!LogToMemory.Active)
                    screen.Do("tap " + System.Text.RegularExpressions.Regex.Match(settings, @"\[(\d+)\] Switch").Groups[1].Value);
                Logger.LogError("marker for the upload");
                screen.Do("tap View log");

                screen.Do("tap Upload");
                Assert.Contains("Upload: Completed!", WaitFor(screen, "Completed", 5000));
                Assert.Contains("marker for the upload", WaitForServer("marker for the upload"));
            }
            finally
            {
                Preferences.LogToMemory = stored;
            }
        }

        // G12: an image the XAML names is downloaded from the server; a missing one gets the
        // fallback image.
        [Fact]
        public void ImagesAreDownloadedFromTheServerWithFallback()
        {
            var logo = new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3, 4 };
            Directory.CreateDirectory(Path.Combine(_folder, "images"));
            File.WriteAllBytes(Path.Combine(_folder, "images", "logo.png"), logo);
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page.Replace(@"<Label Text=""Hello preview"" />", @"<ImageButton Source=""logo.png"" /><ImageButton Source=""missing.png"" />"));
            StartServer();
            var screen = StartPlayer(Address);

            var text = WaitFor(screen, t => System.Text.RegularExpressions.Regex.Matches(t, @"ImageButton ""/").Count == 2);
            var files = System.Text.RegularExpressions.Regex.Matches(text, @"ImageButton ""([^""]+)""");
            Assert.Equal(logo, File.ReadAllBytes(files[0].Groups[1].Value));
            Assert.EndsWith("error_image.png", files[1].Groups[1].Value);
            Assert.Contains("missing.png: not found", ServerOutput);
        }

        // G13: a {Localize} text shows the resx value of the language picked in the settings.
        [Fact]
        public void LocalizedTextFollowsTheLanguagePickedInSettings()
        {
            const string resx = @"<root><data name=""Welcome"" xml:space=""preserve""><value>{0}</value></data></root>";
            File.WriteAllText(Path.Combine(_folder, "Strings.resx"), string.Format(resx, "Welcome"));
            File.WriteAllText(Path.Combine(_folder, "Strings.es.resx"), string.Format(resx, "Bienvenido"));
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page.Replace(@"<Label Text=""Hello preview"" />", @"<Label Text=""{g:Localize Welcome}"" />").Replace(@"Title=""Preview""", @"xmlns:g=""clr-namespace:UXDivers.Gorilla;assembly=UXDivers.Gorilla"" Title=""Preview"""));
            StartServer();
            var screen = StartPlayer(Address);
            Assert.Contains("Label \"Welcome\"", WaitFor(screen, "Welcome"));

            screen.Do("tap Menu");
            var settings = screen.Do("answer Settings");
            var picker = System.Text.RegularExpressions.Regex.Match(settings, @"\[(\d+)\] Picker .*\(es\|Default\)").Groups[1].Value;
            screen.Do("type " + picker + " es");
            screen.Do("tap Back");
            Assert.Contains("Label \"Bienvenido\"", WaitFor(screen, "Bienvenido"));
        }

        // G15: a page whose list has no sample data gets the design-time data recommendation
        // once it is shown.
        [Fact]
        public void RecommendationIsShownAfterThePage()
        {
            File.WriteAllText(Path.Combine(_folder, "Main.xaml"), Page.Replace(@"<Label Text=""Hello preview"" />", @"<Label Text=""Hello preview"" /><ListView />"));
            StartServer();
            var screen = StartPlayer(Address);

            var text = WaitFor(screen, "[alert]");
            Assert.Contains("Hello preview", text);
            Assert.Contains("[alert] Missing Design-Time Data", text);
        }
    }
}
