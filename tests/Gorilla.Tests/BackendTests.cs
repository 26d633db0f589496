/*
 * Starts a local server on a temporary folder holding one XAML page, connects a backend to it,
 * edits the page, waits for the pushed message and disconnects.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GorillaServer;
using UXDivers.Gorilla;
using Xunit;

namespace Gorilla.Tests
{
    public class BackendTests
    {
        // The polling transport, when forced, carries the handshake and the pushed messages; a
        // second handler for a message replaces the first, so a reconnect does not double them.
        [Fact]
        public void PollingCarriesHandshakeAndMessagesToTheLastHandler()
        {
            var folder = Path.Combine(Path.GetTempPath(), "gorilla-backend-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var page = Path.Combine(folder, "Main.xaml");
            File.WriteAllText(page, "<ContentPage xmlns=\"http://xamarin.com/schemas/2014/forms\" />");
            // Port 0 for both listening and discovery lets the system pick free ports, so the test
            // needs no fixed port; server.Address gives the real one.
            using (var server = new Server(ServerOptions.Parse(new[] { folder, "--port", "0", "--discovery-port", "0" }), TextWriter.Null))
            {
                server.Start();
                var backend = new Backend();
                var connected = new ManualResetEventSlim();
                var first = 0;
                var second = new TaskCompletionSource<string>();
                // Answers the known-assemblies request with empty arrays: the test connects with
                // nothing to report.
                backend.KnownAssembliesRequested += (s, e) => e.Respond(new GAssembly[0], new string[0]);
                // connected is set from the status event, so the wait below blocks until
                // Connected, for at most 10 seconds.
                backend.StatusChanged += (s, e) => { if (e.NewStatus == BackendStatus.Connected) connected.Set(); };
                // first counts calls to the earlier handler; the assertion at the end needs it to
                // stay 0.
                backend.On<string>("targetUpdated", data => { first++; return Task.CompletedTask; });
                backend.On<string>("targetUpdated", data => { second.TrySetResult(data); return Task.CompletedTask; });

                // Config.Polling is the only transport passed, so the connection uses polling.
                backend.Connect(server.Address, new[] { Config.Polling }, true);
                Assert.True(connected.Wait(10000));
                File.WriteAllText(page, "<ContentPage xmlns=\"http://xamarin.com/schemas/2014/forms\" Title=\"Changed\" />");

                Assert.True(second.Task.Wait(10000));
                // The payload carries the page text with its quotes backslash-escaped, hence
                // Title=\"Changed\" in the check.
                Assert.Contains("Title=\\\"Changed\\\"", second.Task.Result);
                Assert.Equal(0, first);
                // Status is read straight after Disconnect(true), so it must already be
                // Disconnected when the call returns.
                backend.Disconnect(true);
                Assert.Equal(BackendStatus.Disconnected, backend.Status);
            }
        }
    }
}
