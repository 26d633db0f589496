/*
 * Drives the player through the text screen from fresh starts: the connection page, the menu and
 * status page, settings switches and their stored values, the in-memory log viewer, and discovery
 * across sleep and resume. Each test starts a new player with its own app data folder, and Dispose
 * resets the logging state that statics keep between tests.
 */
using System;
using System.Text.RegularExpressions;
using FormsHost;
using UXDivers.Gorilla;
using Xamarin.Forms;
using Xunit;
using static Gorilla.Tests.PlayerStart;

namespace Gorilla.Tests
{
    /// <summary>
    /// Jobs that work without a server: the player as its start (Player.Program.Start) wires it,
    /// driven through the text screen.
    /// </summary>
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// Both log sinks are stopped, the memory log cleared and the level put back to Error, so
        /// every test begins from the same logging state.
        /// </summary>
        public void Dispose()
        {
            LogToMemory.Stop();
            LogToMemory.Clear();
            LogToConsole.Stop();
            Logger.LogLevel = LogLevel.Error;
        }

        [Fact]
        public void G1_StartShowsTheConnectionPageWithManualAddressEntry()
        {
            var text = StartPlayer().Text;

            Assert.StartsWith("== NavigationPage > ConnectPage", text);
            Assert.Contains("Entry \"Server address (host:port)\"", text);
            Assert.Contains("Button \"Connect\"", text);
            // The coordinator reports the shown page as well as the screen text.
            Assert.True(Coordinator.Instance.IsConnectionPageDisplayed);
            Assert.Equal(PlayerVisualStatus.ConnectionPage, Coordinator.Instance.PlayerStatus);
        }

        [Fact]
        public void G8_MenuStatusShowsTheStatusPageAndBackReturnsToTheConnectionPage()
        {
            var screen = StartPlayer();
            // Tapping Menu opens a sheet with two choices, and answering Status picks one.
            Assert.Contains("[sheet] Menu [Status] [Settings]", screen.Do("tap Menu"));
            Assert.StartsWith("== NavigationPage > StatusPage \"Gorilla status (1.0)\"", screen.Do("answer Status"));
            Assert.Equal(PlayerVisualStatus.StatusPage, Coordinator.Instance.PlayerStatus);

            // Back pops the status page, and the second round checks that the menu still works
            // after returning.
            Assert.StartsWith("== NavigationPage > ConnectPage", screen.Do("tap Back"));
            screen.Do("tap Menu");
            Assert.StartsWith("== NavigationPage > StatusPage", screen.Do("answer Status"));
        }

        [Fact]
        public void G10_SettingsTogglesAreStoredAndApplied()
        {
            // The folder is kept so the second start at the end reads the same stored settings.
            var appData = NewFolder("gorilla-appdata-");
            var screen = StartPlayerIn(appData);
            var settings = screen.Do("tap Settings");
            Assert.StartsWith("== NavigationPage > SettingsPage", settings);

            // The current values are read first rather than assumed, since every switch tap should
            // flip its value.
            bool memory = Preferences.LogToMemory, console = Preferences.LogToConsole, sleep = Preferences.PreventAutoSleep,
                sdk = Preferences.WarnSdkNeeded, sample = Preferences.WarnMissingSampleData, general = Preferences.ShowGeneralIssues;
            var logged = new System.Collections.Generic.List<string>();
            EventHandler<LogEventArgs> log = (sender, e) => logged.Add(e.Message);
            // The level goes to Info before the handler is hooked, so logged holds only what the
            // switch taps log.
            screen.Do("type Log level Info");
            Logger.NewMessage += log;
            // Switches in page order: memory, console, prevent sleep, SDK warning, sample data warning, general issues.
            foreach (Match m in Regex.Matches(settings, @"\[(\d+)\] Switch"))
                screen.Do("tap " + m.Groups[1].Value);
            // Unhooked straight away: the static event would otherwise keep the list alive into
            // later tests.
            Logger.NewMessage -= log;

            Assert.Equal(!memory, Preferences.LogToMemory);
            Assert.Equal(!memory, LogToMemory.Active);
            Assert.Equal(!console, Preferences.LogToConsole);
            Assert.Equal(!console, LogToConsole.Active);
            Assert.Equal(!sleep, Preferences.PreventAutoSleep);
            // The message depends on the starting value: with sleep false, the tap turns
            // prevention on and "prevented" is logged.
            Assert.Contains(sleep ? "[Device] Auto sleep allowed." : "[Device] Auto sleep prevented.", logged);
            Assert.Equal(!sdk, Preferences.WarnSdkNeeded);
            Assert.Equal(!sample, Preferences.WarnMissingSampleData);
            Assert.Equal(!general, Preferences.ShowGeneralIssues);
            Assert.Equal(LogLevel.Info, Preferences.LogLevel);
            Assert.Equal(LogLevel.Info, Logger.LogLevel);
            // Clearing the cache answers with an alert that shows in the screen text.
            Assert.Contains("[alert] Images Cache: Images cache sucessfully cleared.", screen.Do("tap Clear image cache"));

            // The stored log level is applied again at the next start.
            Logger.LogLevel = LogLevel.Error;
            // StartPlayerIn drops the cached settings store first, so Info here is read back from
            // the folder, not from memory.
            StartPlayerIn(appData);
            Assert.Equal(LogLevel.Info, Logger.LogLevel);
        }

        [Fact]
        public void G11_LogViewerShowsTheLogAndClearsIt()
        {
            var screen = StartPlayer();
            screen.Do("tap Settings");
            // The first switch on the page is the memory log; it is tapped only when off, so the
            // test works whatever was stored.
            if (!LogToMemory.Active)
                screen.Do("tap " + Regex.Match(screen.Text, @"\[(\d+)\] Switch").Groups[1].Value);
            Assert.True(LogToMemory.Active);
            // A distinct marker makes the viewer check independent of other log lines.
            Logger.LogError("marker for the log viewer");

            Assert.Contains("marker for the log viewer", screen.Do("tap View log"));
            var cleared = screen.Do("tap Clear");
            Assert.DoesNotContain("marker for the log viewer", cleared);
            // Once cleared, the viewer shows its empty-log label in place of the entries.
            Assert.Contains("\"Log is Empty\"", cleared);
        }

        [Fact]
        public void G14_SleepStopsDiscoveryAndWakeRestartsItOnTheSamePage()
        {
            // --discover makes the start begin discovery, which is checked at once.
            var screen = StartPlayer("--discover");
            // GlobalInstance fetches the shared instance, so its IsDiscovering follows sleep and
            // resume.
            var discovery = DependencyService.Get<IBackendDiscovery>(DependencyFetchTarget.GlobalInstance);
            Assert.True(discovery.IsDiscovering);

            // Sleep and resume are sent on the UI thread; the coordinator flag and discovery are
            // checked to flip together.
            Host.OnUi(screen.App.SendSleep);
            Assert.True(Coordinator.Instance.IsSleep);
            Assert.False(discovery.IsDiscovering);

            Host.OnUi(screen.App.SendResume);
            Assert.False(Coordinator.Instance.IsSleep);
            Assert.True(discovery.IsDiscovering);
            // A short wait lets the UI settle before checking that the connection page is still
            // shown after waking.
            Assert.StartsWith("== NavigationPage > ConnectPage", screen.Do("wait 100"));
        }
    }
}
