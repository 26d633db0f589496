/*
 * Preview options the server sends as JSON, the client-specific part of them, and the languages
 * of the target's resx files.
 */
using System.Collections.Generic;

namespace UXDivers.Gorilla
{
    public class Options
    {
        /// <summary>
        /// Show the page inside a NavigationPage.
        /// </summary>
        public bool withinNavigationPage { get; set; }

        public ClientSpecifics[] clients { get; set; }
    }

    /// <summary>
    /// Options for one kind of client, matched by <see cref="Config.ClientKindId"/>.
    /// </summary>
    public class ClientSpecifics
    {
        public string kind { get; set; }

        /// <summary>
        /// Type mappings: the full name of a type in the XAML to the full name of the type to use
        /// instead, each written "Namespace.Type, Assembly" (the assembly part may be left out).
        /// </summary>
        public Dictionary<string, string> mappings { get; set; }
    }

    /// <summary>
    /// One language of the target's resx files: its culture name (empty for the neutral resx) and
    /// its values by key.
    /// </summary>
    public class ResxLanguage
    {
        public string name { get; set; }

        public bool isDefault { get; set; }

        public Dictionary<string, string> values { get; set; }
    }
}
