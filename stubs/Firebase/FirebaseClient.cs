// Stand-in of FirebaseDatabase.net's FirebaseClient: the database behind a URL is an in-memory JSON tree shared in-process.
using System;
using System.Collections.Concurrent;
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
            Root = databases.GetOrAdd(BaseUrl, _ => new JObject());
        }

        internal string BaseUrl { get; }

        internal FirebaseOptions Options { get; }

        internal JObject Root { get; }

        public ChildQuery Child(string resourceName) => new ChildQuery(this, null, resourceName);
    }
}
