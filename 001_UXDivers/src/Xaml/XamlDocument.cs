/*
 * Defines the abstract model the XAML tools work against. A document has namespace declarations
 * and a root object, objects have properties, and a property's value is text or child objects.
 * XmlNamespace and the XamlHelpers extensions decide when two namespaces are the same. They parse
 * clr-namespace URIs into a CLR namespace and an optional assembly, so a namespace built from
 * parts and one built from a URI compare by the same two values. Concrete subclasses supply
 * parsing, editing and saving.
 */
using System.Collections.Generic;
using System.IO;

namespace UXDivers.Xaml
{
	internal static class XamlHelpers
	{
		/// <summary>
		/// Forms and XAML namespace URIs, each paired with the assembly and CLR namespace it maps
		/// to.
		/// </summary>
		public const string FormsXmlNamespaceUri = "http://xamarin.com/schemas/2014/forms";
		public const string FormsAssemblyName = "Xamarin.Forms.Core";
		public const string FormsClrNamespace = "Xamarin.Forms";

		public const string FormsXamlXmlNamespaceUri = "http://schemas.microsoft.com/winfx/2009/xaml";
		public const string FormsXamlAssemblyName = "Xamarin.Forms.Xaml";
		public const string FormsXamlClrNamespace = "Xamarin.Forms.Xaml";

		public static bool IsFormsNamespace(this XmlNamespace ns)
		{
			return AreEqual (ns, FormsXmlNamespaceUri);
		}

		public static bool IsFormsXamlNamespace(this XmlNamespace ns)
		{
			return AreEqual (ns, FormsXamlXmlNamespaceUri);
		}

		/// <summary>
		/// Linear scan of the declarations, comparing aliases by exact string equality.
		/// </summary>
		public static bool HasNamespaceWithPrefix(this XamlDocument doc, string localAlias)
		{
			foreach (var ns in doc.GetNamespaceDeclarations()) {
				if (ns.LocalAlias == localAlias) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the first declaration that IsEqual accepts, ignoring aliases, or null when none
		/// does.
		/// </summary>
		public static XmlNamespace GetEquivalentNamespace(this XamlDocument doc, XmlNamespace likeNs)
		{
			foreach (var ns in doc.GetNamespaceDeclarations()) {
				if (ns.IsEqual(likeNs)) {
					return ns;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Group 2 is the CLR namespace and group 4 the assembly. The pattern is anchored only at
		/// the end and allows whitespace around ':', ';' and '='.
		/// </summary>
		static string XmlNamespaceRegEx = @"(?:\s*(?:(clr-namespace)\s*:\s*([A-Za-z][A-Za-z0-9.]*))\s*(?:;\s*(?:(assembly)\s*=\s*([A-Za-z][A-Za-z0-9,=\s.]*))\s*)?)$";
		static System.Text.RegularExpressions.Regex XmlNamespaceParser = new System.Text.RegularExpressions.Regex(XmlNamespaceRegEx);

		/// <summary>
		/// A clr-namespace namespace equals the URI only when the URI parses to the same namespace
		/// and assembly; "clr-namespace:App.Views" matches a namespace that has no assembly. Any
		/// other namespace needs exactly the same URI text.
		/// </summary>
		public static bool AreEqual(XmlNamespace xmlNamespace, string localUri)
		{
			if (xmlNamespace.IsClrNamespaceBased) {
				string localNamespace;
				string localAssembly;
				if (MatchClrNamespace (localUri, out localNamespace, out localAssembly)) {
					return localNamespace == xmlNamespace.Namespace && localAssembly == xmlNamespace.AssemblyName;
				}
				return false;
			} else {
				return xmlNamespace.Uri == localUri;
			}
		}

		/// <summary>
		/// Always false for namespaces that are not clr-namespace based.
		/// </summary>
		public static bool AreEqual(XmlNamespace xmlNamespace, string ns, string assemblyName)
		{
			if (xmlNamespace.IsClrNamespaceBased) {
				return xmlNamespace.Namespace == ns && xmlNamespace.AssemblyName == assemblyName;
			}
			return false;
		}

		//returns true if localUri is of the form "clr-namespace:SomeNs(.Ns2);assembly=AssemblyName"
		public static bool MatchClrNamespace(string localUri, out string ns, out string assembly)
		{
			var m = XmlNamespaceParser.Match (localUri);
			ns = assembly = null;
			if (m.Success) {
				ns = m.Groups [2].Value;
				// When the assembly part is absent the assembly stays null, as the other
				// XmlNamespace constructor keeps it.
				if (m.Groups [4].Success) {
					assembly = m.Groups [4].Value;
				}
				return true;
			}
			return false;
		}
	}

	internal abstract class XamlDocument
	{
		protected XamlDocument () { }

		public bool IsFileBased { get { return FilePath != null; } }
		public string FilePath { get; protected set; }
		public XamlObject RootObject { get; protected set; }

		public abstract XmlNamespace GetDefaultNamespace();
		public abstract XmlNamespace GetLocalNamespace(string localName);
		public abstract IEnumerable<XmlNamespace> GetNamespaceDeclarations();
		public abstract bool AddNamespace(XmlNamespace newNs);

		public abstract void Save (StreamWriter writer);
		public abstract string GetXml();
	}

	internal abstract class XamlObject
	{
		protected XamlObject () { }

		public abstract string FullName{get;}

		public abstract string Name{ get; }

		public abstract bool IsRootObject{ get; }

		public abstract bool IsDetached{get;}

		public abstract bool IsValueObject{ get; }
		public abstract string Value{get;}

		public abstract XmlNamespace Namespace{ get; }

		public abstract XamlProperty GetProperty (string propertyName);
		public abstract XamlProperty GetAttachedProperty (XmlNamespace ns, string className, string propertyName);
		public abstract XamlProperty GetAttachedProperty (string className, string propertyName);
		public abstract IEnumerable<XamlProperty> GetAllProperties ();
		public abstract IEnumerable<XamlProperty> GetObjectProperties ();
		public abstract XamlProperty CreateProperty (string name, string value);
		public abstract bool RemoveProperty (string name);
		public abstract void SetValue (string newValue);

		public abstract XamlProperty GetDirectiveProperty(string directiveName);
		public abstract XamlProperty ContentProperty{ get; }

		public abstract int GetPropertyCount();

		public abstract bool Remove ();
		public abstract void Replace (XamlObject obj);

		public abstract string GetXml ();
	}

	abstract class XamlProperty
	{
		public string FullName { get; protected set;}
		public string Name { get; protected set;}
		public bool IsNameless { get; protected set; }
		public bool IsAttached { get; protected set; }
		public bool IsNamespaceDeclaration{ get; protected set; }

		public abstract XmlNamespace Namespace{ get; }

		/// <summary>
		/// A null ValueNodes list and an empty one both count as holding no objects.
		/// </summary>
		public virtual bool IsObjectContainer { get { return ValueNodes != null && ValueNodes.Count > 0; } }
		public abstract IReadOnlyList<XamlObject> ValueNodes{ get; }
		//value might not be a single value but a collection of markups that we need to be careful
		public string Value { get; protected set; }

		public abstract bool Remove ();
		public abstract bool RemoveElement (XamlObject obj);
		public abstract void SetValue (string newValue);

		public abstract ValueAnalysis AnalyzeValue();
	}

	internal abstract class XmlNamespace
	{
		/// <summary>
		/// Builds the URI from the parts, for example "clr-namespace:App;assembly=AppLib", and
		/// leaves out the assembly part when assembly is null.
		/// </summary>
		protected XmlNamespace(string alias, string ns,string assembly)
		{

			LocalAlias = alias;
			Namespace = ns;
			AssemblyName = assembly;
			IsClrNamespaceBased = true;
			Uri = assembly != null ? string.Format("clr-namespace:{0};assembly={1}", ns, assembly) : string.Format("clr-namespace:{0}", ns);
		}

		/// <summary>
		/// Parses the URI. A URI not in clr-namespace form is kept as opaque text, with Namespace
		/// and AssemblyName left null.
		/// </summary>
		protected XmlNamespace(string alias, string uri)
		{
			string ns, assembly;
			if (XamlHelpers.MatchClrNamespace (uri, out ns, out assembly)) {
				Namespace = ns;
				AssemblyName = assembly;
				IsClrNamespaceBased = true;
			} else {
				IsClrNamespaceBased = false;
			}
			Uri = uri;
			LocalAlias = alias;
		}

		public string LocalAlias { get; protected set; }
		public string AssemblyName { get; protected set; }
		public string Namespace { get; protected set; }
		public bool IsClrNamespaceBased { get; protected set; }
		public string Uri { get; protected set; }

		public bool IsEqual(string namespaceUri)
		{
			return XamlHelpers.AreEqual (this, namespaceUri);
		}

		/// <summary>
		/// Aliases never matter here. Clr-namespace namespaces compare by namespace and assembly,
		/// others by exact URI, and the two kinds are never equal.
		/// </summary>
		public bool IsEqual(XmlNamespace other)
		{
			if (IsClrNamespaceBased) {
				if (!other.IsClrNamespaceBased) {
					return false;
				}
				return string.Equals (Namespace, other.Namespace) && string.Equals (AssemblyName, other.AssemblyName);
			}
			if (other.IsClrNamespaceBased) {
				return false;
			}
			return string.Equals (Uri, other.Uri);
		}
	}
}
