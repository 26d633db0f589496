using System.IO;
using System.Xml.Linq;

namespace UXDivers.Xaml
{
	/// <summary>
	/// Reads and writes markup with System.Xml.Linq, keeping white space and line information.
	/// </summary>
	internal class XamlManager : IXamlManager
	{
		const LoadOptions Options = LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo;

		public XamlDocument Read (string xaml)
		{
			return new LinqXamlDocument (XDocument.Parse (xaml, Options), null);
		}

		public XamlDocument ReadFile (string filePath)
		{
			return new LinqXamlDocument (XDocument.Load (filePath, Options), filePath);
		}

		public void SaveFile (XamlDocument document, string filePath)
		{
			using (var writer = new StreamWriter (filePath)) {
				document.Save (writer);
			}
		}

		public XmlNamespace CreateNamespace (string alias, string @namespace, string assembly)
		{
			return new LinqXmlNamespace (alias, @namespace, assembly);
		}

		public XmlNamespace CreateNamespace (string alias, string uri)
		{
			return new LinqXmlNamespace (alias, uri);
		}

		public XamlObject CloneWithNewName (XamlObject obj, string name)
		{
			return CloneWithNewNameAndNamespace (obj, name, obj.Namespace);
		}

		/// <summary>
		/// The copy is detached and keeps every attribute and child; the object's own property
		/// elements ("Old.Member") are renamed after it ("New.Member").
		/// </summary>
		public XamlObject CloneWithNewNameAndNamespace (XamlObject obj, string name, XmlNamespace ns)
		{
			var source = (LinqXamlObject)obj;
			var oldName = source.Element.Name;
			XNamespace newNs = ns != null ? ns.Uri : string.Empty;
			var clone = new XElement (newNs + name, source.Element.Attributes (), source.Element.Nodes ());
			foreach (var element in clone.Elements ()) {
				var localName = element.Name.LocalName;
				if (element.Name.Namespace == oldName.Namespace && localName.StartsWith (oldName.LocalName + ".")) {
					element.Name = newNs + (name + localName.Substring (oldName.LocalName.Length));
				}
			}
			return new LinqXamlObject (clone, source.Document);
		}
	}
}
