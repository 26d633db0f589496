/*
 * Resource ids of the player's own icons, embedded in this assembly under
 * UXDivers.Gorilla.Images, in three scales: the plain one, "@2x" and "@3x". The scale follows the
 * screen density the platform reports; without an IEnvironmentInfo the plain one is used.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal static class ImageHelper
    {
        const string ResourcePrefix = "UXDivers.Gorilla.Images.";

        /// <summary>
        /// Each getter only passes a base name; the id is built whether or not such a resource is
        /// embedded.
        /// </summary>
        public static string GetIconServerOnListForCurrentResolution()
        {
            return GetResource("icon_server_on_list");
        }

        public static string GetIconServerErrorOnListForCurrentResolution()
        {
            return GetResource("icon_server_error_on_list");
        }

        public static string GetToolbarGearIconForCurrentResolution()
        {
            return GetResource("toolbar_gear");
        }

        public static string GetDiscoveredServersEmptyForCurrentResolution()
        {
            return GetResource("discovered_servers_empty");
        }

        public static string GetDeviceConnectedForCurrentResolution()
        {
            return GetResource("device_connected");
        }

        public static string GetChevronRightIconResourceForCurrentResolution()
        {
            return GetResource("chevron_right");
        }

        public static string GetDeleteIconResourceForCurrentResolution()
        {
            return GetResource("delete");
        }

        static string GetResource(string name)
        {
            return ResourcePrefix + name + GetScaleSuffix() + ".png";
        }

        static string GetScaleSuffix()
        {
            // The service is looked up on every call, so the suffix follows whatever environment
            // is registered at that moment.
            var environment = DependencyService.Get<IEnvironmentInfo>();
            if (environment == null)
                return string.Empty;
            switch (environment.PlatformScreenResolution)
            {
                // XHigh selects the 2x image, and XxHigh and XxxHigh share the 3x one; every other
                // value falls to the default branch and gets the plain image.
                case HostResolution.XHigh:
                    return "@2x";
                case HostResolution.XxHigh:
                case HostResolution.XxxHigh:
                    return "@3x";
                default:
                    return string.Empty;
            }
        }
    }
}
