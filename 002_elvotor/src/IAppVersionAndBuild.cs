/*
 * Declares reading the app's version number and build number as strings.
 */
namespace elvotor
{
    public interface IAppVersionAndBuild
    {
        string GetVersionNumber();
        string GetBuildNumber();
    }
}
