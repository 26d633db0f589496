/*
 * The player's Application: it applies the stored log preferences, creates the default app
 * connector, initializes the coordinator with it (which shows the connection page) and forwards
 * sleep and resume to the coordinator.
 */
using UXDivers.Gorilla;
using Xamarin.Forms;

namespace DefaultAppConnector
{
    public class PlayerApplication : Application
    {
        public PlayerApplication(Config config, string applicationTitle = null, string version = null, Color? navigationBarColor = null)
        {
            Logger.LogLevel = UXDivers.Gorilla.Preferences.LogLevel;
            if (UXDivers.Gorilla.Preferences.LogToMemory && !LogToMemory.Active)
                LogToMemory.Start();
            if (UXDivers.Gorilla.Preferences.LogToConsole && !LogToConsole.Active)
                LogToConsole.Start();

            Connector = new AppConnector(this, applicationTitle, version, navigationBarColor);
            Coordinator.Initialize(Connector, config);
            UXDivers.Gorilla.Preferences.NotifyApplicationCurrentInitialized();
        }

        public AppConnector Connector { get; private set; }

        protected override void OnSleep()
        {
            Coordinator.Instance.Sleep();
        }

        protected override void OnResume()
        {
            Coordinator.Instance.WakeUp();
        }
    }
}
