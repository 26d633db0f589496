// Stand-in of Xamarin.Essentials' device APIs: main thread, display, connectivity, taken from the Xamarin.Forms platform stand-in.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Device.Info.PixelScreenSize.Width, Device.Info.PixelScreenSize.Height, Device.Info.ScalingFactor);
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet,
    }

    // Env OFFLINE=1: no connection.
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => Environment.GetEnvironmentVariable("OFFLINE") == "1" ? NetworkAccess.None : NetworkAccess.Internet;
    }
}
