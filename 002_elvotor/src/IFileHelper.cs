/*
 * Declares local file path lookup and setting, reading or checking user defaults.
 */
namespace elvotor
{
    public interface IFileHelper
    {
        string GetLocalFilePath(string filename);
        void SetUserDefaults(string strain);
        string GetUserDefaults();
        bool ContainsUserDefaults();
    }
}
