/*
 * Registers the player's portable services with the DependencyService: JSON loading and
 * inspection over Newtonsoft, and XAML loading over Xamarin.Forms' own runtime loader. Platform
 * heads call SetupPcl once at start, after registering their platform services.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Gorilla
{
    public static class GorillaCore
    {
        public static void SetupPcl()
        {
            // Each line maps an interface to the type that DependencyService.Get creates for it,
            // so these portable implementations are what callers of Get receive for these
            // interfaces.
            DependencyService.Register<IJsonLoader, JsonLoader>();
            DependencyService.Register<IJsonInspector, JsonInspector>();
            DependencyService.Register<IXamlLoader, XamlLoader>();
            DependencyService.Register<IBackend, Backend>();
            DependencyService.Register<IBackendDiscovery, BackendDiscovery>();
            DependencyService.Register<UXDivers.Xaml.ITransformationManager, UXDivers.Xaml.TransformationManager>();
        }

        class JsonLoader : IJsonLoader
        {
            public object LoadObject(string json)
            {
                // JToken.Parse reads the whole text first, so malformed JSON throws a
                // JsonReaderException before any JsonObject is built.
                return JsonObject.From(JToken.Parse(json));
            }

            public object LoadObjectAndGetProperty(string json, string propertyName)
            {
                // The text is parsed again on every call; if LoadObject yields anything other than
                // a JsonObject, the as-cast in GetProperty makes the result null.
                return new JsonInspector().GetProperty(LoadObject(json), propertyName);
            }
        }

        class JsonInspector : IJsonInspector
        {
            public object GetProperty(object obj, string propertyName)
            {
                // A null or non-JsonObject argument gives null rather than throwing.
                return (obj as JsonObject)?[propertyName];
            }

            public IEnumerable<string> GetPropertiesNames(object obj)
            {
                // The empty fallback lets callers enumerate the result without a null check.
                return (obj as JsonObject)?.Names ?? Enumerable.Empty<string>();
            }
        }

        class XamlLoader : IXamlLoader
        {
            public void LoadFromXaml<TView>(TView view, string xaml) where TView : BindableObject
            {
                // This fills the existing view in place rather than creating a new one.
                view.LoadFromXaml(xaml);
            }

            public void LoadResourceDictionary(ResourceDictionary rd, string xaml)
            {
                rd.LoadFromXaml(xaml);
            }
        }
    }
}
