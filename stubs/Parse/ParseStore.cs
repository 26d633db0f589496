// Stand-in of a Parse server's storage: the classes and their rows, read from a JSON file {"className": [ {row}, ... ], ...}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Parse
{
    internal static class ParseStore
    {
        static Dictionary<string, List<Dictionary<string, object>>> classes;

        internal static void Load(string file)
        {
            var root = JObject.Parse(File.ReadAllText(file));
            var loaded = new Dictionary<string, List<Dictionary<string, object>>>();

            foreach (var cls in root.Properties())
            {
                var rows = new List<Dictionary<string, object>>();
                var n = 0;
                foreach (JObject row in (JArray)cls.Value)
                {
                    var fields = (Dictionary<string, object>)ToValue(row);
                    if (!fields.ContainsKey("objectId"))
                        fields["objectId"] = cls.Name + (++n);
                    rows.Add(fields);
                }
                loaded[cls.Name] = rows;
            }

            classes = loaded;
        }

        internal static List<Dictionary<string, object>> Rows(string className)
        {
            if (classes == null)
                throw new InvalidOperationException("You must call ParseClient.Initialize before using the Parse Library.");

            // An unknown class is an empty one, as on a server.
            return classes.TryGetValue(className, out var rows) ? rows : new List<Dictionary<string, object>>();
        }

        // Arrays come back as List<object>, nested objects as Dictionary<string, object>, whole numbers as long.
        static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToValue(p.Value));
                case JTokenType.Array:
                    return token.Select(ToValue).ToList();
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
