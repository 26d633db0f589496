/*
 * Reads and saves XAML documents, creates XML namespaces from an alias and either a namespace plus
 * assembly or a URI, and clones objects under a new name.
 */
using System.Runtime.CompilerServices;

namespace UXDivers.Xaml
{
	interface IXamlManager
	{
		XamlDocument Read(string xaml);

		XamlDocument ReadFile(string filePath);

		void SaveFile(XamlDocument document, string filePath);

		XmlNamespace CreateNamespace(string alias, string @namespace, string assembly);

		XmlNamespace CreateNamespace(string alias, string uri);

		/// <summary>
		/// XamlManager implements this by calling CloneWithNewNameAndNamespace with the object's
		/// own namespace.
		/// </summary>
		XamlObject CloneWithNewName(XamlObject obj, string name);

		XamlObject CloneWithNewNameAndNamespace(XamlObject obj, string name, XmlNamespace ns);
	}

}
