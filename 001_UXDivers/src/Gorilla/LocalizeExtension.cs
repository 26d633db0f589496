/*
 * XAML markup extension that looks up a localized value by key from
 * CultureManager.Instance.Resources. It returns either a live Binding or a value read once by
 * reflection.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Marks Key as the content property, so the key can be written without naming the property.
    /// </summary>
    [ContentProperty("Key")]
    public class LocalizeExtension : IMarkupExtension
    {
        public LocalizeExtension()
        {
            // Making UseBinding default true to allow property
            // changed notification to be pushed to the provided
            // value. Therefore, instead of a simple value,
            // always use a Binding to the Resources object
            // with an object path exactly as Key
            UseBinding = true;
        }

        public string Key { get; set; }

        public bool UseBinding { get; set; }

        /// <summary>
        /// A null Key yields null in both modes.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                return null;

            if (UseBinding)
            {
                var binding = new Binding();
                binding.Source = CultureManager.Instance;
                // Key "Title" gives the path Resources.Title against CultureManager.Instance, so
                // the path is resolved through the Resources property of the manager.
                binding.Path = String.Format("Resources.{0}", Key);
                return binding;
            }
            else
            {
                var resourcesObject = CultureManager.Instance.Resources;
                if (resourcesObject != null)
                {
                    // assuming resource keys can only be evaluated on
                    // properties
                    // Resources that do not implement IReflectableType are read through their
                    // own type.
                    var reflectableType = resourcesObject as IReflectableType ?? resourcesObject.GetType().GetTypeInfo();
                    if (reflectableType != null)
                    {
                        // assuming resources will always declare instances public
                        // non-indexed properties because we will only grab declared properties
                        var property = reflectableType.GetTypeInfo().GetDeclaredProperty(Key);
                        if (property != null)
                        {
                            return property.GetValue(resourcesObject);
                        }
                        else
                        {
                            Logger.LogVerbose("[Localization] Property not found in resources, key '{0}' will evaluato to null", Key);
                        }
                    }
                }
                else
                {
                    Logger.LogVerbose("[Localization] Resources not available, key '{0}' will evaluato to null", Key);
                }
            }

            return null;
        }
    }
}
