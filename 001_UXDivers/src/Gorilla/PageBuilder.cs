/*
 * Turns a XAML string into a Page. It reads only the root element to work out which CLR type to
 * create, including generic arguments from x:TypeArguments, creates that type by reflection, and
 * hands the instance and the full XAML to a platform-supplied IXamlLoader. Roots that are not
 * pages are wrapped in a ContentPage. Problems found while reading the root are reported to the
 * ErrorTracker and give a null result. Reader, type-loading and loader exceptions reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Xamarin.Forms;
using System.IO;
using System.Reflection;

namespace UXDivers.Gorilla
{
    internal class PageBuilder
    {
        private IXamlLoader _xamlLoader;

        /// <summary>
        /// Resolved from the DependencyService on first use and cached afterwards. While no
        /// implementation is registered, every access throws GorillaCriticalException.
        /// </summary>
        internal IXamlLoader XamlLoader
        {
            get
            {
                if (_xamlLoader == null)
                {
                    _xamlLoader = Xamarin.Forms.DependencyService.Get<IXamlLoader>(DependencyFetchTarget.GlobalInstance);
                    if (_xamlLoader == null)
                        throw new GorillaCriticalException(String.Format(SR.PlatformSpecificServiceNotFound, nameof(XamlLoader)));

                }
                return _xamlLoader;
            }
        }

        /// <summary>
        /// This nested TypeInfo hides System.Reflection.TypeInfo inside PageBuilder, which is why
        /// the reflection code below uses var. It holds a full type name, an assembly name and, on
        /// the root only, its type arguments.
        /// </summary>
        private class TypeInfo
        {
            public TypeInfo(string type, string assembly)
            {
                TypeFullName = type;
                AssemblyName = assembly;
            }
            public string TypeFullName { get; set; }
            public TypeInfo[] Arguments { get; set; }
            public string AssemblyName { get; set; }
        }

        internal Page BuildXamlPage(string xaml, ErrorTracker issueTracker)
        {
            // Load xml from the XAML and figure out what object we need to instantiate

            using (var reader = XmlReader.Create(new System.IO.StringReader(xaml)))
            {
                // MoveToContent skips the declaration, comments and whitespace. Anything other
                // than an element at that point is reported and yields null.
                if (reader.MoveToContent() == XmlNodeType.Element)
                {
                    var rootType = GetRootType(reader, issueTracker);
                    if (rootType != null)
                        return CreatePage(rootType, xaml);
                }
                else
                {
                    // weird
                    var message = SR.XamlCannotRetrieveRootError;

                    // Notify about this issue
                    issueTracker.AddError(message);
                }
            }

            return null;
        }

        /// <summary>
        /// Expects the reader on the root element. A prefixed name such as local:MyPage is resolved
        /// through its namespace URI. An unprefixed name is taken as a Forms type, so
        /// &lt;ContentPage&gt; becomes Xamarin.Forms.ContentPage in the Forms assembly, whatever
        /// the default xmlns says.
        /// </summary>
        private static TypeInfo GetRootType(XmlReader reader, ErrorTracker issueTracker)
        {
            TypeInfo rootType = null;

            // Try to capture the namespace from the element
            if (reader.Name.Contains(":"))
            {
                var rootXMLNamespace = reader.NamespaceURI;

                string rootNamespace, assemblyName;

                if (GetNamespaceAndAssembly(reader.NamespaceURI, out rootNamespace, out assemblyName))
                {
                    rootType = new TypeInfo(
                        String.Format("{0}.{1}", rootNamespace, reader.LocalName),
                        assemblyName);
                }
                else
                {
                    // Note: This could happen if the root element prefix is not
                    // defined in namespace as it is user custom namespace
                    // or the XAML does not have a defined x:Class for the associated element.
                    // In this case, we should throw an exception back to user

                    var message = String.Format(SR.XamlRootElementWithoutAssembly, reader.Name, rootXMLNamespace);

                    // Notify about this issue
                    issueTracker.AddError(message);

                    // Do not go any further
                    return null;
                }
            }
            else
            {
                // If no document namespace defined, asume the Root element belongs to Forms

                rootType = new TypeInfo(
                        String.Format("Xamarin.Forms.{0}", reader.LocalName),
                        Coordinator.FormsAssemblyName);
            }

            // Collect all namespace declarations and find our x:TypeArguments
            var allNamespaces = new Dictionary<string, string>();

            String typeArguments = null;

            // Attribute names are compared literally, so TypeArguments is recognised only under
            // the prefix x. The default xmlns is stored under the empty prefix, so that unprefixed
            // type arguments can be looked up.
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    if (reader.Name == "x:TypeArguments")
                    {
                        typeArguments = reader.Value;
                    }
                    else if (reader.Name == "xmlns")
                    {
                        allNamespaces.Add(string.Empty, reader.Value);
                    }
                    else if (reader.Name.StartsWith("xmlns:", StringComparison.Ordinal))
                    {
                        allNamespaces.Add(reader.LocalName, reader.Value);
                    }

                } while (reader.MoveToNextAttribute());
            }

            if (!String.IsNullOrEmpty(typeArguments))
            {
                string[] prefixAndName;

                // Each comma-separated entry becomes one argument. For example, "local:Item,
                // x:String" gives local:Item and x:String, each trimmed and split at the colon
                // into prefix and name; no prefix means the default namespace. The arguments' own
                // Arguments are never filled.
                var genericArgs = typeArguments.Split(new char[] { ',' });

                var typeArgsDefn = new TypeInfo[genericArgs.Length];

                for (int i = 0; i < genericArgs.Length; i++)
                {
                    prefixAndName = genericArgs[i].Trim().Split(new char[] { ':' });

                    var prefix = String.Empty;

                    var typeName = prefixAndName.Length == 1 ? prefixAndName[0] : prefixAndName[1];

                    if (prefixAndName.Length == 2)
                        prefix = prefixAndName[0];

                    string xmlNamespace = null;

                    // A prefix not declared on the root element stops the build with an error, as
                    // does a namespace that GetNamespaceAndAssembly cannot map.
                    if (!allNamespaces.TryGetValue(prefix, out xmlNamespace))
                    {
                        var message = String.Format(SR.UndefinedXmlNamespace, prefix, rootType.TypeFullName);

                        // Notify about this issue
                        issueTracker.AddError(message);

                        // Do not go any further
                        return null;
                    }

                    string typeNamespace, assemblyName;

                    // Form the Type argument
                    if (GetNamespaceAndAssembly(xmlNamespace, out typeNamespace, out assemblyName))
                    {
                        var typeARG = String.Format("{0}.{1}", typeNamespace, typeName);

                        // Append the X-Param TypeName with generic ARGs
                        typeArgsDefn[i] = new TypeInfo(typeARG, assemblyName);
                    }
                    else
                    {
                        // Notify about this issue
                        var errorMessage = String.Format(SR.UnknownXmlNamespace, prefix, rootType.TypeFullName, xmlNamespace);

                        issueTracker.AddError(errorMessage);

                        // Do not go any further
                        return null;
                    }
                }

                rootType.Arguments = typeArgsDefn;
            }

            return rootType;
        }

        /// <summary>
        /// For "clr-namespace:App.Pages;assembly=App" the namespace is the text between the first
        /// ':' and the first ';', which is App.Pages, and the assembly is everything after the
        /// first '=', which is App. This branch needs both ';' and '='. Otherwise only the exact
        /// Forms and XAML schema URIs are mapped, and anything else returns false with both outputs
        /// null.
        /// </summary>
        private static bool GetNamespaceAndAssembly(string xmlNsDefinition, out string @namespace, out string assemblyName)
        {
            var colon = xmlNsDefinition.IndexOf(":", StringComparison.Ordinal);
            var semicolon = xmlNsDefinition.IndexOf(";", StringComparison.Ordinal);
            var equals = xmlNsDefinition.IndexOf("=", StringComparison.Ordinal);

            if (semicolon != -1 && equals != -1)
            {
                @namespace = xmlNsDefinition.Substring(colon + 1, semicolon - colon - 1);
                assemblyName = xmlNsDefinition.Substring(equals + 1);
            }
            else
            {
                if (xmlNsDefinition == "http://xamarin.com/schemas/2014/forms")
                {
                    @namespace = "Xamarin.Forms";
                    assemblyName = Coordinator.FormsAssemblyName;
                }
                else if (xmlNsDefinition == "http://schemas.microsoft.com/winfx/2009/xaml")
                {
                    @namespace = "Xamarin.Forms.Xaml";
                    assemblyName = "Xamarin.Forms.Xaml";
                }
                else
                {
                    @namespace = assemblyName = null;
                    return false;
                }
            }

            return true;
        }

        private Page CreatePage(TypeInfo rootType, string xaml)
        {
            Page page;

            bool isGeneric = rootType.Arguments != null && rootType.Arguments.Length > 0;

            var className = rootType.TypeFullName;

            // Generic definitions are looked up by their arity-suffixed name, such as
            // App.Pages.ListPage`1 for one argument, and then closed with MakeGenericType.
            if (isGeneric)
                className = className + "`" + rootType.Arguments.Length;

            // Expecting Type to be non-null and couldn't be null
            // due to way its being constructed
            var typeObject = Type.GetType(
                String.Format("{0}, {1}", className, rootType.AssemblyName), true);

            if (isGeneric)
            {
                var generics = rootType.Arguments;
                var genericArgsObj = new Type[generics.Length];

                for (int i = 0; i < generics.Length; i++)
                {
                    var typeArg = generics[i];

                    // throwOnError is true, so an unknown type or assembly throws instead of
                    // returning null, for the root and for each argument.
                    genericArgsObj[i] = Type.GetType(
                        String.Format("{0}, {1}", typeArg.TypeFullName, typeArg.AssemblyName), true);
                }

                typeObject = typeObject.MakeGenericType(genericArgsObj);
            }

            var pageTypeInfo = typeof(Page).GetTypeInfo();

            // A root that is not a Page must be a View, because the cast below throws for any
            // other type. The XAML is loaded into the view before it becomes the Content of a new
            // ContentPage.
            if (!pageTypeInfo.IsAssignableFrom(typeObject.GetTypeInfo()))
            {
                // Not page but force it to be a ContentView
                var view = (View)Activator.CreateInstance(typeObject);

                XamlLoader.LoadFromXaml(view, xaml);

                page = new ContentPage { Content = view };
            }
            else
            {
                // Is Page then find the x:Class and the x:Type Arguments if any and instantiate it
                page = (Page)Activator.CreateInstance(typeObject);

                XamlLoader.LoadFromXaml(page, xaml);
            }

            return page;
        }
    }
}
