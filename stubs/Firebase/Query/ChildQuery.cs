// Stand-in of FirebaseDatabase.net's ChildQuery: reads and writes one path of the client's tree, as the REST client would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Firebase.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Firebase.Database.Query
{
    public class ChildQuery
    {
        readonly FirebaseClient client;
        readonly string[] path;

        internal ChildQuery(FirebaseClient client, ChildQuery parent, string resourceName)
        {
            this.client = client;
            // Empty segments fall away, as they do in the request URL.
            path = (parent?.path ?? new string[0])
                .Concat((resourceName ?? "").Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                .ToArray();
        }

        /// <summary>
        /// No request is sent anywhere here: the URL only goes into the exception message, while
        /// the library sends each call as an HTTP request to this address.
        /// </summary>
        string Url => client.BaseUrl + string.Join("/", path) + "/.json";

        public ChildQuery Child(string resourceName) => new ChildQuery(client, this, resourceName);

        public async Task<IReadOnlyCollection<FirebaseObject<T>>> OnceAsync<T>()
        {
            await Authorize(null);
            lock (client.Root)
            {
                var node = Find() as JObject;
                if (node == null)
                    return new List<FirebaseObject<T>>();
                return node.Properties()
                    .OrderBy(p => p.Name, StringComparer.Ordinal)
                    .Select(p => new FirebaseObject<T>(p.Name, p.Value.ToObject<T>()))
                    .ToList();
            }
        }

        public async Task<T> OnceSingleAsync<T>()
        {
            await Authorize(null);
            lock (client.Root)
            {
                var node = Find();
                return node == null ? default(T) : node.ToObject<T>();
            }
        }

        // Stores the object under a new push key of this path.
        public async Task<FirebaseObject<T>> PostAsync<T>(T obj)
        {
            var data = JsonConvert.SerializeObject(obj);
            await Authorize(data);
            lock (client.Root)
            {
                // The key is made locally, whereas a real POST has the server choose the key and
                // send it back.
                var key = PushKey.Next();
                Write(path.Concat(new[] { key }).ToArray(), JToken.Parse(data));
                // Every write rewrites the whole file for this host, where the library sends only
                // this path's data to the server.
                client.Save();
                return new FirebaseObject<T>(key, obj);
            }
        }

        public async Task PutAsync<T>(T obj)
        {
            var data = JsonConvert.SerializeObject(obj);
            await Authorize(data);
            lock (client.Root)
            {
                Write(path, JToken.Parse(data));
                client.Save();
            }
        }

        public async Task DeleteAsync()
        {
            await Authorize(null);
            lock (client.Root)
            {
                Write(path, null);
                client.Save();
            }
        }

        // A request without a token is refused as the database's rules refuse an unauthenticated one.
        async Task Authorize(string requestData)
        {
            var factory = client.Options.AuthTokenAsyncFactory;
            var token = factory == null ? null : await factory().ConfigureAwait(false);
            if (string.IsNullOrEmpty(token))
                throw new FirebaseException(Url, requestData, "{\n  \"error\" : \"Permission denied\"\n}");
        }

        JToken Find()
        {
            JToken node = client.Root;
            foreach (var segment in path)
            {
                node = (node as JObject)?[segment];
                if (node == null)
                    return null;
            }
            return node.DeepClone();
        }

        // Null values are not kept; writing nothing removes the node, and parents left empty go with it.
        void Write(string[] at, JToken value)
        {
            value = WithoutNulls(value);
            if (at.Length == 0)
            {
                client.Root.RemoveAll();
                if (value is JObject whole)
                    foreach (var p in whole.Properties())
                        client.Root.Add(p.Name, p.Value);
                return;
            }

            var parents = new List<JObject> { client.Root };
            for (var i = 0; i < at.Length - 1; i++)
            {
                var next = parents[i][at[i]] as JObject;
                if (next == null)
                {
                    if (value == null)
                        return;
                    next = new JObject();
                    parents[i][at[i]] = next;
                }
                parents.Add(next);
            }

            if (value != null)
            {
                parents[at.Length - 1][at[at.Length - 1]] = value;
                return;
            }

            parents[at.Length - 1].Remove(at[at.Length - 1]);
            for (var i = at.Length - 1; i > 0 && !parents[i].HasValues; i--)
                parents[i - 1].Remove(at[i - 1]);
        }

        static JToken WithoutNulls(JToken value)
        {
            if (value == null || value.Type == JTokenType.Null)
                return null;
            if (value is JObject obj)
            {
                var kept = new JObject();
                foreach (var p in obj.Properties())
                {
                    var v = WithoutNulls(p.Value);
                    if (v != null)
                        kept.Add(p.Name, v);
                }
                return kept.HasValues ? kept : null;
            }
            return value;
        }
    }
}
