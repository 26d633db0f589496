// Stand-in of the desktop server of the XAML preview player: the served folder and its payloads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Formatting = Newtonsoft.Json.Formatting;
using Newtonsoft.Json.Linq;

namespace GorillaServer
{
    /// <summary>
    /// The folder served as the developer's project: the target page, App.xaml, NAME.json sample
    /// data, .resx languages and the images/ folder.
    /// </summary>
    public class ProjectFolder
    {
        readonly ServerOptions _options;
        readonly long _startTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        string _target;
        string _data;
        int _targetId;
        int _sampleDataId;

        public ProjectFolder(ServerOptions options)
        {
            _options = options;
            _target = FindTarget();
        }

        public string Folder => _options.Folder;

        public string Target => _target;

        /// <summary>
        /// The assemblies the player listed in its last handshake.
        /// </summary>
        public string[] PlayerAssemblies { get; set; } = new string[0];

        string AppXamlPath => Path.Combine(Folder, "App.xaml");

        /// <summary>
        /// The target named by the option, else the .xaml changed last (App.xaml aside).
        /// </summary>
        public string FindTarget()
        {
            if (_options.Target != null)
                return Path.GetFullPath(Path.Combine(Folder, _options.Target));
            return Directory.GetFiles(Folder, "*.xaml")
                .Where(f => !string.Equals(Path.GetFileName(f), "App.xaml", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(File.GetLastWriteTimeUtc)
                .FirstOrDefault();
        }

        /// <summary>
        /// Looks at the folder again; true when the target is another file now.
        /// </summary>
        public bool Refresh()
        {
            var target = FindTarget();
            if (target == _target)
                return false;
            _target = target;
            _targetId++;
            return true;
        }

        JObject Base(IEnumerable<string> processed)
        {
            return new JObject
            {
                ["targetId"] = _targetId,
                ["sampleDataId"] = _sampleDataId,
                ["serverStartTime"] = _startTime,
                ["processedFiles"] = new JArray(processed.ToArray()),
            };
        }

        public JObject Change()
        {
            var change = Base(new string[0]);
            change["name"] = _target == null ? null : Path.GetFileName(_target);
            change["path"] = _target;
            change["project"] = Path.GetFileName(Folder);
            return change;
        }

        /// <summary>
        /// XML well-formedness errors of the target and App.xaml, with file and position.
        /// </summary>
        public JArray Check()
        {
            var issues = new JArray();
            foreach (var file in new[] { _target, AppXamlPath })
            {
                if (file == null || !File.Exists(file))
                    continue;
                try
                {
                    using (var reader = XmlReader.Create(file))
                        while (reader.Read()) { }
                }
                catch (XmlException ex)
                {
                    issues.Add(new JObject
                    {
                        ["summary"] = string.Format("XAML: {0} ({1})", ex.Message, Path.GetFileName(file)),
                        ["message"] = ex.Message,
                        ["area"] = "Xaml",
                        ["scope"] = "Req",
                        ["position"] = new JObject { ["file"] = file, ["line"] = ex.LineNumber, ["column"] = ex.LinePosition },
                    });
                }
            }
            return issues;
        }

        public JObject Issues(JArray errors)
        {
            var payload = Base(new[] { _target, AppXamlPath }.Concat(Directory.GetFiles(Folder, "*.resx")));
            payload["errors"] = errors;
            payload["warnings"] = Warnings(Read(_target));
            return payload;
        }

        static readonly Regex ResourceReference = new Regex(@"\{(?:Static|Dynamic)Resource\s+([^\s}]+)\s*\}");
        static readonly Regex NamespaceAssembly = new Regex(@"xmlns:[\w.\-]+\s*=\s*[""'][^""']*assembly=([\w.\-]+)");
        static readonly Regex ResourceKey = new Regex(@"x:Key\s*=\s*[""']([^""']*)[""']");

        /// <summary>
        /// What a desktop server warns of: a resource the target refers to whose key neither the
        /// target nor App.xaml defines, and a key of a default .resx that its language .resx lacks.
        /// </summary>
        JArray Warnings(string target)
        {
            var warnings = new JArray();
            target = target ?? "";
            var keys = ResourceKey.Matches(target + Read(AppXamlPath)).Select(m => m.Groups[1].Value).ToList();
            foreach (var key in ResourceReference.Matches(target).Select(m => m.Groups[1].Value).Distinct().Except(keys))
                warnings.Add(Warning(string.Format("XAML: no resource of key '{0}' in the page or App.xaml ({1})", key, Path.GetFileName(_target)), "Xaml", "Req", _target));
            foreach (var file in Directory.GetFiles(Folder, "*.resx").OrderBy(f => f))
            {
                var parts = Path.GetFileNameWithoutExtension(file).Split('.');
                var main = Path.Combine(Folder, string.Join(".", parts.Take(parts.Length - 1)) + ".resx");
                if (parts.Length > 1 && File.Exists(main))
                    foreach (var key in ResxKeys(main).Except(ResxKeys(file)))
                        warnings.Add(Warning(string.Format("Resx: {0} lacks the key '{1}' of {2}", Path.GetFileName(file), key, Path.GetFileName(main)), "Data", "Sol", file));
            }
            return warnings;
        }

        static JObject Warning(string summary, string area, string scope, string file)
        {
            return new JObject { ["summary"] = summary, ["area"] = area, ["scope"] = scope, ["position"] = new JObject { ["file"] = file } };
        }

        static IEnumerable<string> ResxKeys(string file)
        {
            return XDocument.Load(file).Root.Elements("data").Select(item => (string)item.Attribute("name"));
        }

        /// <summary>
        /// Everything the player needs to show the target, every part marked as affected, with the
        /// errors that <see cref="Check"/> found.
        /// </summary>
        public JObject Update(JArray errors)
        {
            var data = Read(_target == null ? null : Path.ChangeExtension(_target, ".json"));
            if (data != _data)
            {
                _data = data;
                _sampleDataId++;
            }
            var payload = Base(new[] { _target, AppXamlPath, Path.ChangeExtension(_target ?? "", ".json") }
                .Concat(Directory.GetFiles(Folder, "*.resx")));
            var xaml = Read(_target);
            payload["errors"] = errors;
            payload["warnings"] = Warnings(xaml);
            payload["xaml"] = errors.Count > 0 ? xaml : WithImageDownloads(xaml);
            payload["xamlAffected"] = true;
            payload["appXaml"] = Read(AppXamlPath);
            payload["data"] = data;
            payload["dataAffected"] = true;
            payload["options"] = Options();
            payload["optionsAffected"] = true;
            payload["resxData"] = Languages();
            payload["resxAffected"] = true;
            payload["isEmptyPage"] = !File.Exists(_target);
            payload["statusOk"] = errors.Count == 0;
            payload["issuesCount"] = errors.Count;
            // The assemblies the target's namespaces name that the player (itself aside) did not list.
            payload["bannedAssemblies"] = new JArray(NamespaceAssembly.Matches(xaml ?? "").Select(m => m.Groups[1].Value)
                .Where(a => a != PlayerAssembly).Except(PlayerAssemblies).ToArray());
            return payload;
        }

        public JObject Combined()
        {
            var payload = Update(Check());
            payload.Merge(Change());
            return payload;
        }

        string Options()
        {
            var options = new JObject { ["withinNavigationPage"] = _options.NavigationPage };
            if (_options.MappingsFile != null)
            {
                options["clients"] = new JArray(new JObject
                {
                    ["kind"] = _options.ClientKind,
                    ["mappings"] = JToken.Parse(File.ReadAllText(_options.MappingsFile)),
                });
            }
            return options.ToString(Formatting.None);
        }

        /// <summary>
        /// NAME.resx is the default language, NAME.CULTURE.resx the language CULTURE.
        /// </summary>
        string Languages()
        {
            var languages = new Dictionary<string, JObject>();
            foreach (var file in Directory.GetFiles(Folder, "*.resx").OrderBy(f => f))
            {
                var parts = Path.GetFileNameWithoutExtension(file).Split('.');
                var culture = parts.Length > 1 ? parts[parts.Length - 1] : "";
                if (!languages.TryGetValue(culture, out var language))
                {
                    language = languages[culture] = new JObject { ["name"] = culture, ["isDefault"] = culture == "", ["values"] = new JObject() };
                }
                foreach (var item in XDocument.Load(file).Root.Elements("data"))
                    language["values"][(string)item.Attribute("name")] = (string)item.Element("value");
            }
            return languages.Count == 0 ? null : new JArray(languages.Values).ToString(Formatting.None);
        }

        /// <summary>
        /// An image of images/: images/PLATFORM/DENSITY/NAME first, then images/NAME.
        /// </summary>
        public string FindImage(string platform, string density, string name)
        {
            var images = Path.Combine(Folder, "images");
            foreach (var candidate in new[] { Path.Combine(images, platform, density, name), Path.Combine(images, name) })
            {
                var full = Path.GetFullPath(candidate);
                if (full.StartsWith(images + Path.DirectorySeparatorChar) && File.Exists(full))
                    return full;
            }
            return null;
        }

        static readonly string[] ImageProperties = { "Source", "ImageSource", "BackgroundImageSource", "IconImageSource" };
        const string PlayerAssembly = "UXDivers.Gorilla";
        const string PlayerNamespace = "clr-namespace:UXDivers.Gorilla;assembly=" + PlayerAssembly;

        /// <summary>
        /// Images named in the XAML are loaded by the player from this server: an image property
        /// set to a name (not a markup extension) becomes the player's ImageProperties and an
        /// ImageDownloader behavior. Menu and toolbar items (no visual elements) keep their names.
        /// </summary>
        string WithImageDownloads(string xaml)
        {
            if (xaml == null)
                return xaml;
            var document = XDocument.Parse(xaml, LoadOptions.PreserveWhitespace);
            XNamespace g = PlayerNamespace;
            var changed = false;
            foreach (var element in document.Descendants().ToList())
            {
                if (element.Name.LocalName.Contains('.') || element.Name.LocalName.EndsWith("Item"))
                    continue;
                var image = element.Attributes().FirstOrDefault(a => !a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.None
                    && ImageProperties.Contains(a.Name.LocalName) && !a.Value.TrimStart().StartsWith("{"));
                if (image == null)
                    continue;
                image.Remove();
                element.Add(new XAttribute(g + "ImageProperties.ImageName", image.Value),
                    new XAttribute(g + "ImageProperties.ImageProject", Path.GetFileName(Folder)),
                    new XAttribute(g + "ImageProperties.ImagePropertyName", image.Name.LocalName));
                var behaviors = element.Name.Namespace + (element.Name.LocalName + ".Behaviors");
                var holder = element.Element(behaviors);
                if (holder == null)
                    element.AddFirst(holder = new XElement(behaviors));
                holder.Add(new XElement(g + "ImageDownloader"));
                changed = true;
            }
            if (!changed)
                return xaml;
            if (document.Root.GetPrefixOfNamespace(g) == null)
                document.Root.Add(new XAttribute(XNamespace.Xmlns + "gorillaImages", PlayerNamespace));
            return document.ToString(SaveOptions.DisableFormatting);
        }

        static string Read(string file)
        {
            return file != null && File.Exists(file) ? File.ReadAllText(file) : null;
        }
    }
}
