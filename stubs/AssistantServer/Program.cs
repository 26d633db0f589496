// Stand-in of the strain-recommendation web function: the console start (port from --port N or env ASSISTANT_PORT, default 7071).
using System;
using System.Threading;

namespace AssistantServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 7071;
            var setting = Environment.GetEnvironmentVariable("ASSISTANT_PORT");
            for (var i = 0; i < args.Length - 1; i++)
                if (args[i] == "--port")
                    setting = args[i + 1];
            if (!string.IsNullOrEmpty(setting) && !int.TryParse(setting, out port))
            {
                Console.Error.WriteLine($"Not a port: {setting}");
                return 2;
            }

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();

            using (var server = Server.Start(port))
            {
                Console.WriteLine($"AssistantServer listening on {server.Url} (data: {server.DataFile}); Ctrl+C stops it.");
                stop.Wait();
            }
            return 0;
        }
    }
}
