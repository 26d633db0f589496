/*
 * Files of the app in the app-data folder; the user defaults (the strain of the day) in a file there.
 */
using System.IO;
using FormsHost;

namespace elvotor.Linux
{
    public class FileHelper : IFileHelper
    {
        static string UserDefaultsPath => Path.Combine(Host.AppData, "userdefaults.json");

        public string GetLocalFilePath(string filename)
        {
            return Path.Combine(Host.AppData, filename);
        }

        public void SetUserDefaults(string strain)
        {
            File.WriteAllText(UserDefaultsPath, strain);
        }

        public string GetUserDefaults()
        {
            return File.Exists(UserDefaultsPath) ? File.ReadAllText(UserDefaultsPath) : null;
        }

        public bool ContainsUserDefaults()
        {
            return File.Exists(UserDefaultsPath);
        }
    }
}
