// Stand-in of the Parse SDK's ParseClient: Initialize loads the objects from a local JSON data file instead of a server.
using System;
using System.IO;

namespace Parse
{
    public static class ParseClient
    {
        public class Configuration
        {
            public string ApplicationID { get; set; }
            public string Key { get; set; }
            public string ServerURI { get; set; }
            public VersionInformation VersionInfo { get; set; }

            public struct VersionInformation
            {
                public static VersionInformation Inferred => new VersionInformation();
            }
        }

        // No server is asked: the objects are read from the file named by env PARSE_DATA, else the sample file shipped beside this assembly.
        public static void Initialize(Configuration configuration)
        {
            var file = Environment.GetEnvironmentVariable("PARSE_DATA");
            if (string.IsNullOrEmpty(file))
                file = Path.Combine(Path.GetDirectoryName(typeof(ParseClient).Assembly.Location), "parse-data.json");

            ParseStore.Load(file);
        }
    }
}
