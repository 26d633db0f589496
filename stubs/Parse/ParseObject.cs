// Stand-in of the Parse SDK's ParseObject: one stored object of a class, as a query returns it.
using System;
using System.Collections.Generic;

namespace Parse
{
    public class ParseObject
    {
        readonly Dictionary<string, object> fields;

        internal ParseObject(Dictionary<string, object> fields)
        {
            ObjectId = fields.TryGetValue("objectId", out var id) ? (string)id : null;
            this.fields = new Dictionary<string, object>(fields);
            this.fields.Remove("objectId");
        }

        /// <summary>
        /// Read-only in this stub, unlike the Parse SDK, where ObjectId can also be set.
        /// </summary>
        public string ObjectId { get; }

        public object this[string key] => fields[key];

        public bool ContainsKey(string key) => fields.ContainsKey(key);

        public T Get<T>(string key)
        {
            var value = fields[key];
            if (value == null || value is T)
                return (T)value;
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public static ParseQuery<ParseObject> GetQuery(string className) => new ParseQuery<ParseObject>(className);
    }
}
