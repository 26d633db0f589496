// Stand-in of Xam.Plugin.Connectivity: the connection state is read from env OFFLINE (1 = no connection).
using System;

namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new ConnectivityImplementation();

        class ConnectivityImplementation : IConnectivity
        {
            public bool IsConnected => Environment.GetEnvironmentVariable("OFFLINE") != "1";
        }
    }
}
