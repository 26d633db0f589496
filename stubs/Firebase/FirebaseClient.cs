// Stand-in of FirebaseDatabase.net's FirebaseClient: the database behind a URL is a JSON tree kept in a file in the app-data folder.
using System;
using System.Collections.Concurrent;
using System.IO;
using Firebase.Database.Query;
using Newtonsoft.Json.Linq;

namespace Firebase.Database
{
    public class FirebaseClient
    {
        static readonly ConcurrentDictionary<string, JObject> databases = new ConcurrentDictionary<string, JObject>();

        public FirebaseClient(string baseUrl, FirebaseOptions options = null)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
            Options = options ?? new FirebaseOptions();
            FilePath = Path.Combine(Environment.GetEnvironmentVariable("APP_DATA") ?? "appdata", "firebase-" + new Uri(BaseUrl).Host + ".json");
            Root = databases.GetOrAdd(FilePath, path => File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject());
        }

        internal string BaseUrl { get; }

        internal FirebaseOptions Options { get; }

        internal JObject Root { get; }

        // The tree's file: read when a client for it is first made, written after each change.
        internal string FilePath { get; }

        internal void Save() => File.WriteAllText(FilePath, Root.ToString());

        public ChildQuery Child(string resourceName) => new ChildQuery(this, null, resourceName);
    }
}
