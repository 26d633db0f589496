/*
 * The player's start on the text screen: initializes the platform stand-in, registers the
 * platform services, registers the portable services (GorillaCore.SetupPcl), builds the Config
 * from the arguments and runs the player's Application.
 *
 * Arguments: [HOST:PORT] connect to that server at start; --discover [NAME] search for servers
 * (and connect to the one named NAME); --port N discovery port; --auto-connect connect at start to
 * the last server connected to. With none of these the connection page asks for an address.
 * Besides the text screen's commands, "sleep" and "resume" send the app to sleep and wake it.
 */
using System;
using DefaultAppConnector;
using FormsHost;
using UXDivers.Gorilla;
using Xamarin.Forms;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var screen = Start(args);
            screen.Run(new LifecycleInput(Console.In, screen.App), Console.Out);
            // The app goes to sleep when the program quits, which closes the link to the server.
            Host.OnUi(screen.App.SendSleep);
            return 0;
        }

        /// <summary>
        /// The screen's commands, plus the phone's own "sleep" and "resume": they send the app to
        /// sleep or wake it, and the screen is printed again as after "wait 0".
        /// </summary>
        class LifecycleInput : System.IO.TextReader
        {
            readonly System.IO.TextReader _input;
            readonly Application _app;

            public LifecycleInput(System.IO.TextReader input, Application app)
            {
                _input = input;
                _app = app;
            }

            public override string ReadLine()
            {
                var line = _input.ReadLine();
                switch (line?.Trim())
                {
                    case "sleep":
                        Host.OnUi(_app.SendSleep);
                        return "wait 0";
                    case "resume":
                        Host.OnUi(_app.SendResume);
                        return "wait 0";
                }
                return line;
            }
        }

        /// <summary>
        /// Wires the player as its start does and shows its Application on the text screen.
        /// </summary>
        public static Screen Start(string[] args, string appData = null)
        {
            Host.Init(appData);
            RegisterPlatformServices();
            GorillaCore.SetupPcl();
            var config = BuildConfig(args);
            var version = Environment.GetEnvironmentVariable("APP_VERSION") ?? "1.0";
            return Screen.Show(() => new PlayerApplication(config, null, version));
        }

        static void RegisterPlatformServices()
        {
            DependencyService.RegisterSingleton<IUIThreadHelper>(new UIThreadHelper());
            DependencyService.RegisterSingleton<ISettings>(new FileSettings(System.IO.Path.Combine(Host.AppData, "settings.json")));
            DependencyService.RegisterSingleton<IDeviceSleep>(new DeviceSleep());
            DependencyService.RegisterSingleton<IEnvironmentInfo>(new EnvironmentInfo());
            DependencyService.RegisterSingleton<IErrorImage>(new ErrorImage(Host.AppData));
            DependencyService.RegisterSingleton<IImageServiceLocator>(new ImageServiceLocator());
            DependencyService.RegisterSingleton<IConsole>(new ConsoleService());
        }

        /// <summary>
        /// A server address connects to it at start; --discover searches (auto-connecting to NAME
        /// when given); otherwise no connection is made until the user asks.
        /// </summary>
        internal static Config BuildConfig(string[] args)
        {
            string server = null, name = null;
            bool discover = false, autoConnect = false;
            int port = 0;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--discover":
                        discover = true;
                        if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                            name = args[++i];
                        break;
                    case "--port":
                        port = int.Parse(args[++i]);
                        break;
                    case "--auto-connect":
                        autoConnect = true;
                        break;
                    default:
                        server = args[i];
                        break;
                }
            }
            if (server != null)
                return new Config(new Uri(server.Contains("://") ? server : "http://" + server));
            if (discover)
            {
                return name != null ? (port > 0 ? new Config(port, name) : new Config(name)) : (port > 0 ? new Config(port) : new Config() { AutoDiscovery = true });
            }
            return port > 0 ? new Config(port) { AutoDiscovery = false, AutoConnect = autoConnect } : new Config() { AutoConnect = autoConnect };
        }
    }
}
