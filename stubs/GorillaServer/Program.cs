// Stand-in of the desktop server of the XAML preview player: command line.
using System;
using System.IO;
using System.Threading;

namespace GorillaServer
{
    public static class Program
    {
        const string Usage = @"usage: GorillaServer FOLDER [options]
  --port N             HTTP/WebSocket port on 127.0.0.1 (default 9090, 0 = a free one)
  --name NAME          server name announced to discovery (default GorillaServer)
  --target FILE.xaml   the target page (default: the .xaml changed last, App.xaml aside)
  --discovery-port N   UDP port answering discovery probes on 127.0.0.1 (default 14578, 0 = off)
  --protocol VERSION   protocol version announced in the handshake (default 1.0)
  --navigation-page    ask the player to wrap the page in a NavigationPage
  --mappings FILE.json client object mappings sent in the options (a JSON object)
  --client-kind KIND   the client kind the mappings are for (default none)";

        public static int Main(string[] args)
        {
            ServerOptions options;
            try
            {
                options = ServerOptions.Parse(args);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                Console.Error.WriteLine(Usage);
                return 2;
            }
            using (var server = new Server(options, Console.Out))
            {
                server.Start();
                var done = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
                done.Wait();
            }
            return 0;
        }
    }

    public class ServerOptions
    {
        public string Folder;
        public int Port = 9090;
        public string Name = "GorillaServer";
        public string Target;
        public int DiscoveryPort = 14578;
        public string Protocol = "1.0";
        public bool NavigationPage;
        public string MappingsFile;
        public string ClientKind;

        public static ServerOptions Parse(string[] args)
        {
            var o = new ServerOptions();
            for (int i = 0; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value for " + args[i]);
                switch (args[i])
                {
                    case "--port": o.Port = int.Parse(Next()); break;
                    case "--name": o.Name = Next(); break;
                    case "--target": o.Target = Next(); break;
                    case "--discovery-port": o.DiscoveryPort = int.Parse(Next()); break;
                    case "--protocol": o.Protocol = Next(); break;
                    case "--navigation-page": o.NavigationPage = true; break;
                    case "--mappings": o.MappingsFile = Next(); break;
                    case "--client-kind": o.ClientKind = Next(); break;
                    default:
                        if (args[i].StartsWith("--") || o.Folder != null)
                            throw new ArgumentException("unknown argument " + args[i]);
                        o.Folder = args[i];
                        break;
                }
            }
            if (o.Folder == null || !Directory.Exists(o.Folder))
                throw new ArgumentException("FOLDER missing or not found");
            o.Folder = Path.GetFullPath(o.Folder);
            return o;
        }
    }
}
