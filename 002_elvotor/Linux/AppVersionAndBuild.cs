/*
 * The app's version from the APP_VERSION setting (default 1.0), as VersionTracking sees it too.
 */
using System;

namespace elvotor.Linux
{
    public class AppVersionAndBuild : IAppVersionAndBuild
    {
        public string GetVersionNumber()
        {
            var version = Environment.GetEnvironmentVariable("APP_VERSION");
            return string.IsNullOrEmpty(version) ? "1.0" : version;
        }

        public string GetBuildNumber()
        {
            return GetVersionNumber();
        }
    }
}
