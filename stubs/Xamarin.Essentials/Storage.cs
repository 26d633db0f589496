// Stand-in of Xamarin.Essentials' stored values: Preferences, SecureStorage and VersionTracking kept in files in APP_DATA.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    // A JSON file of string values in the app-data folder (env APP_DATA, default ./appdata).
    sealed class KeyFile
    {
        readonly string name;

        public KeyFile(string name)
        {
            this.name = name;
        }

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("APP_DATA");
                return Path.GetFullPath(string.IsNullOrEmpty(folder) ? "appdata" : folder);
            }
        }

        string FilePath => Path.Combine(Folder, name);

        public Dictionary<string, string> Load()
        {
            lock (this)
            {
                var path = FilePath;
                return File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
            }
        }

        public void Change(Action<Dictionary<string, string>> change)
        {
            lock (this)
            {
                var values = Load();
                change(values);
                Directory.CreateDirectory(Folder);
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }
    }

    public static class Preferences
    {
        static readonly KeyFile file = new KeyFile("preferences.json");

        public static bool ContainsKey(string key) => file.Load().ContainsKey(key);

        public static string Get(string key, string defaultValue) => file.Load().TryGetValue(key, out var value) ? value : defaultValue;

        public static int Get(string key, int defaultValue) => file.Load().TryGetValue(key, out var value) ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;

        public static void Set(string key, string value) => file.Change(values =>
        {
            if (value == null)
                values.Remove(key);
            else
                values[key] = value;
        });

        public static void Set(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, bool value) => Set(key, value.ToString(CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are written as plain JSON text in securestorage.json in this stub, unlike
        /// Xamarin.Essentials, which encrypts them with the platform's key store (Keychain on iOS,
        /// Keystore on Android).
        /// </summary>
        static readonly KeyFile file = new KeyFile("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.FromResult(file.Load().TryGetValue(key, out var value) ? value : null);

        public static Task SetAsync(string key, string value)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            file.Change(values => values[key] = value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            bool removed = false;
            file.Change(values => removed = values.Remove(key));
            return removed;
        }
    }

    // The versions launched so far, with the current one (env APP_VERSION, default 1.0) added at the first use
    // in each app-data folder (a test that re-points APP_DATA starts a fresh install).
    public static class VersionTracking
    {
        static readonly KeyFile file = new KeyFile("versiontracking.json");
        static readonly Dictionary<string, bool> firstLaunch = new Dictionary<string, bool>();

        public static bool IsFirstLaunchForCurrentVersion
        {
            get
            {
                lock (firstLaunch)
                {
                    var folder = KeyFile.Folder;
                    if (!firstLaunch.TryGetValue(folder, out var first))
                    {
                        var version = Environment.GetEnvironmentVariable("APP_VERSION");
                        version = string.IsNullOrEmpty(version) ? "1.0" : version;
                        file.Change(values =>
                        {
                            first = !values.ContainsKey(version);
                            values[version] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                        });
                        firstLaunch[folder] = first;
                    }
                    return first;
                }
            }
        }
    }
}
