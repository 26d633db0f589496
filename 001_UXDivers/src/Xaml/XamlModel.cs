using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UXDivers.Xaml
{
	/// <summary>
	/// A markup document kept as an XDocument. Namespace declarations are read from, and added to,
	/// the root element.
	/// </summary>
	internal class LinqXamlDocument : XamlDocument
	{
		readonly XDocument _document;

		public LinqXamlDocument (XDocument document, string filePath)
		{
			_document = document;
			FilePath = filePath;
			RootObject = new LinqXamlObject (document.Root, this);
		}

		internal void SetRootObject (XamlObject root)
		{
			RootObject = root;
		}

		public override XmlNamespace GetDefaultNamespace ()
		{
			var ns = _document.Root.GetDefaultNamespace ();
			return ns == XNamespace.None ? null : new LinqXmlNamespace (null, ns.NamespaceName);
		}

		/// <summary>
		/// The namespace the root maps to the given prefix; no prefix means the default namespace.
		/// </summary>
		public override XmlNamespace GetLocalNamespace (string localName)
		{
			if (string.IsNullOrEmpty (localName)) {
				return GetDefaultNamespace ();
			}
			var ns = _document.Root.GetNamespaceOfPrefix (localName);
			return ns == null ? null : new LinqXmlNamespace (localName, ns.NamespaceName);
		}

		public override IEnumerable<XmlNamespace> GetNamespaceDeclarations ()
		{
			foreach (var attr in _document.Root.Attributes ()) {
				if (attr.IsNamespaceDeclaration) {
					yield return new LinqXmlNamespace (attr.Name.Namespace == XNamespace.Xmlns ? attr.Name.LocalName : null, attr.Value);
				}
			}
		}

		/// <summary>
		/// Declares the namespace on the root under its alias; false when the alias is missing or
		/// already declared.
		/// </summary>
		public override bool AddNamespace (XmlNamespace newNs)
		{
			if (string.IsNullOrEmpty (newNs.LocalAlias) || this.HasNamespaceWithPrefix (newNs.LocalAlias)) {
				return false;
			}
			_document.Root.SetAttributeValue (XNamespace.Xmlns + newNs.LocalAlias, newNs.Uri);
			return true;
		}

		public override void Save (StreamWriter writer)
		{
			_document.Save (writer, SaveOptions.DisableFormatting);
		}

		public override string GetXml ()
		{
			var xml = _document.ToString (SaveOptions.DisableFormatting);
			return _document.Declaration != null ? _document.Declaration + xml : xml;
		}
	}

	/// <summary>
	/// An object element. Child elements named "Type.Member" are property elements; the other
	/// children and the text form the content property.
	/// </summary>
	internal class LinqXamlObject : XamlObject
	{
		public LinqXamlObject (XElement element, LinqXamlDocument document)
		{
			Element = element;
			Document = document;
		}

		public XElement Element { get; }

		public LinqXamlDocument Document { get; }

		public override string FullName {
			get { return LinqXmlNamespace.GetQualifiedName (Element, Element.Name); }
		}

		public override string Name {
			get { return Element.Name.LocalName; }
		}

		public override bool IsRootObject {
			get { return Element.Parent == null && Element.Document != null; }
		}

		public override bool IsDetached {
			get { return Element.Parent == null && Element.Document == null; }
		}

		/// <summary>
		/// An object given by its text alone, such as &lt;x:String&gt;Hello&lt;/x:String&gt;.
		/// </summary>
		public override bool IsValueObject {
			get {
				return !Element.HasElements && !Element.Attributes ().Any (a => !a.IsNamespaceDeclaration)
					&& !string.IsNullOrWhiteSpace (Element.Value);
			}
		}

		public override string Value {
			get { return IsValueObject ? Element.Value : null; }
		}

		public override XmlNamespace Namespace {
			get { return LinqXmlNamespace.Create (Element, Element.Name.Namespace); }
		}

		public override XamlProperty GetProperty (string propertyName)
		{
			var attr = Element.Attribute (propertyName);
			if (attr != null) {
				return new LinqXamlProperty (this, attr);
			}
			var element = Element.Element (Element.Name.Namespace + (Element.Name.LocalName + "." + propertyName));
			return element != null ? new LinqXamlProperty (this, element) : null;
		}

		/// <summary>
		/// An attached property is written "Class.Property", as an attribute or a property element.
		/// An attribute without prefix names a class of the default namespace.
		/// </summary>
		public override XamlProperty GetAttachedProperty (XmlNamespace ns, string className, string propertyName)
		{
			var localName = className + "." + propertyName;
			XNamespace xns = ns != null ? ns.Uri : string.Empty;
			var attr = Element.Attribute (xns + localName);
			if (attr == null && xns == Element.GetDefaultNamespace ()) {
				attr = Element.Attribute (localName);
			}
			if (attr != null) {
				return new LinqXamlProperty (this, attr);
			}
			var element = Element.Element (xns + localName);
			return element != null ? new LinqXamlProperty (this, element) : null;
		}

		public override XamlProperty GetAttachedProperty (string className, string propertyName)
		{
			return GetAttachedProperty (Document.GetDefaultNamespace (), className, propertyName);
		}

		/// <summary>
		/// Attributes (namespace declarations included), then property elements in document order,
		/// with the content property where its first node stands.
		/// </summary>
		public override IEnumerable<XamlProperty> GetAllProperties ()
		{
			var properties = new List<XamlProperty> ();
			foreach (var attr in Element.Attributes ()) {
				properties.Add (new LinqXamlProperty (this, attr));
			}
			var content = GetContentNodes ();
			foreach (var node in Element.Nodes ()) {
				var element = node as XElement;
				if (element != null && IsPropertyElement (element)) {
					properties.Add (new LinqXamlProperty (this, element));
				} else if (content.Count > 0 && node == content [0]) {
					properties.Add (new LinqXamlProperty (this, content));
				}
			}
			return properties;
		}

		public override IEnumerable<XamlProperty> GetObjectProperties ()
		{
			return GetAllProperties ().Where (p => p.IsObjectContainer);
		}

		public override XamlProperty CreateProperty (string name, string value)
		{
			Element.SetAttributeValue (name, value);
			return GetProperty (name);
		}

		public override bool RemoveProperty (string name)
		{
			var property = GetProperty (name);
			return property != null && property.Remove ();
		}

		public override void SetValue (string newValue)
		{
			Element.Value = newValue;
		}

		/// <summary>
		/// A directive is an attribute or element of the XAML language namespace, e.g. x:Name.
		/// </summary>
		public override XamlProperty GetDirectiveProperty (string directiveName)
		{
			foreach (var attr in Element.Attributes ()) {
				if (!attr.IsNamespaceDeclaration && attr.Name.LocalName == directiveName && IsXamlLanguageNamespace (attr.Name.Namespace)) {
					return new LinqXamlProperty (this, attr);
				}
			}
			foreach (var element in Element.Elements ()) {
				if (element.Name.LocalName == directiveName && IsXamlLanguageNamespace (element.Name.Namespace)) {
					return new LinqXamlProperty (this, element);
				}
			}
			return null;
		}

		public override XamlProperty ContentProperty {
			get {
				var content = GetContentNodes ();
				return content.Count > 0 ? new LinqXamlProperty (this, content) : null;
			}
		}

		public override int GetPropertyCount ()
		{
			return GetAllProperties ().Count ();
		}

		/// <summary>
		/// The root object cannot be removed, and a detached object has nothing to be removed from.
		/// </summary>
		public override bool Remove ()
		{
			if (Element.Parent == null) {
				return false;
			}
			Element.Remove ();
			return true;
		}

		/// <summary>
		/// Puts obj where this object stands; this object becomes detached.
		/// </summary>
		public override void Replace (XamlObject obj)
		{
			var isRoot = IsRootObject;
			Element.ReplaceWith (((LinqXamlObject)obj).Element);
			if (isRoot) {
				Document.SetRootObject (obj);
			}
		}

		public override string GetXml ()
		{
			return Element.ToString (SaveOptions.DisableFormatting);
		}

		internal static bool IsPropertyElement (XElement element)
		{
			return element.Name.LocalName.IndexOf ('.') != -1;
		}

		static bool IsXamlLanguageNamespace (XNamespace ns)
		{
			return new LinqXmlNamespace (null, ns.NamespaceName).IsFormsXamlNamespace ();
		}

		/// <summary>
		/// Child objects that are not property elements, and text that is not only white space.
		/// </summary>
		List<XNode> GetContentNodes ()
		{
			return Element.Nodes ().Where (n => {
				var element = n as XElement;
				if (element != null) {
					return !IsPropertyElement (element);
				}
				var text = n as XText;
				return text != null && !string.IsNullOrWhiteSpace (text.Value);
			}).ToList ();
		}
	}

	/// <summary>
	/// A property given by an attribute, a property element, or the nameless content of an object.
	/// </summary>
	internal class LinqXamlProperty : XamlProperty
	{
		readonly LinqXamlObject _owner;
		readonly XAttribute _attribute;
		readonly XElement _element;
		readonly List<XNode> _content;

		public LinqXamlProperty (LinqXamlObject owner, XAttribute attribute)
		{
			_owner = owner;
			_attribute = attribute;
			IsNamespaceDeclaration = attribute.IsNamespaceDeclaration;
			FullName = !IsNamespaceDeclaration ? LinqXmlNamespace.GetQualifiedName (owner.Element, attribute.Name)
				: attribute.Name.Namespace == XNamespace.Xmlns ? "xmlns:" + attribute.Name.LocalName : "xmlns";
			SetNames (attribute.Name.LocalName, !IsNamespaceDeclaration);
			Value = attribute.Value;
		}

		public LinqXamlProperty (LinqXamlObject owner, XElement element)
		{
			_owner = owner;
			_element = element;
			FullName = LinqXmlNamespace.GetQualifiedName (element, element.Name);
			SetNames (element.Name.LocalName, true);
			Value = element.HasElements ? null : element.Value;
		}

		public LinqXamlProperty (LinqXamlObject owner, List<XNode> content)
		{
			_owner = owner;
			_content = content;
			IsNameless = true;
			Value = content.OfType<XElement> ().Any () ? null : string.Concat (content.OfType<XText> ().Select (t => t.Value)).Trim ();
		}

		/// <summary>
		/// "Type.Member" gives the name Member; it is attached when Type is not the owner's type.
		/// </summary>
		void SetNames (string localName, bool memberSyntax)
		{
			var dot = memberSyntax ? localName.LastIndexOf ('.') : -1;
			Name = dot == -1 ? localName : localName.Substring (dot + 1);
			IsAttached = dot != -1 && localName.Substring (0, dot) != _owner.Name;
		}

		public override XmlNamespace Namespace {
			get {
				if (_element != null) {
					return LinqXmlNamespace.Create (_element, _element.Name.Namespace);
				}
				if (_attribute == null) {
					return null;
				}
				if (IsNamespaceDeclaration) {
					return new LinqXmlNamespace (_attribute.Name.Namespace == XNamespace.Xmlns ? _attribute.Name.LocalName : null, _attribute.Value);
				}
				if (_attribute.Name.Namespace != XNamespace.None) {
					return LinqXmlNamespace.Create (_owner.Element, _attribute.Name.Namespace);
				}
				// An unprefixed attached property names a class of the default namespace.
				return IsAttached ? LinqXmlNamespace.Create (_owner.Element, _owner.Element.GetDefaultNamespace ()) : null;
			}
		}

		public override IReadOnlyList<XamlObject> ValueNodes {
			get {
				IEnumerable<XElement> elements;
				if (_element != null) {
					elements = _element.Elements ();
				} else if (_content != null) {
					elements = _content.OfType<XElement> ();
				} else {
					elements = Enumerable.Empty<XElement> ();
				}
				return elements.Select (e => (XamlObject)new LinqXamlObject (e, _owner.Document)).ToList ();
			}
		}

		public override bool Remove ()
		{
			if (_attribute != null) {
				_attribute.Remove ();
			} else if (_element != null) {
				_element.Remove ();
			} else {
				foreach (var node in _content) {
					node.Remove ();
				}
			}
			return true;
		}

		public override bool RemoveElement (XamlObject obj)
		{
			var element = ((LinqXamlObject)obj).Element;
			if ((_element != null && element.Parent == _element) || (_content != null && _content.Contains (element))) {
				element.Remove ();
				return true;
			}
			return false;
		}

		public override void SetValue (string newValue)
		{
			if (_attribute != null) {
				_attribute.Value = newValue;
			} else if (_element != null) {
				_element.Value = newValue;
			} else {
				var first = _content [0];
				first.AddBeforeSelf (new XText (newValue));
				foreach (var node in _content) {
					node.Remove ();
				}
			}
			Value = newValue;
		}

		public override ValueAnalysis AnalyzeValue ()
		{
			if (IsObjectContainer) {
				return ValueAnalysis.CreateObjectValue (ValueNodes);
			}
			return ValueAnalysis.Analyze (Value ?? string.Empty);
		}
	}

	internal class LinqXmlNamespace : XmlNamespace
	{
		public LinqXmlNamespace (string alias, string ns, string assembly) : base (alias, ns, assembly)
		{
		}

		public LinqXmlNamespace (string alias, string uri) : base (alias, uri)
		{
		}

		/// <summary>
		/// The namespace with the prefix it has where element stands; null for no namespace.
		/// </summary>
		internal static XmlNamespace Create (XElement element, XNamespace ns)
		{
			if (ns == XNamespace.None) {
				return null;
			}
			return new LinqXmlNamespace (element.GetPrefixOfNamespace (ns), ns.NamespaceName);
		}

		/// <summary>
		/// The name as written in markup, "prefix:Name" or "Name".
		/// </summary>
		internal static string GetQualifiedName (XElement element, XName name)
		{
			var prefix = name.Namespace == XNamespace.None ? null : element.GetPrefixOfNamespace (name.Namespace);
			return string.IsNullOrEmpty (prefix) ? name.LocalName : prefix + ":" + name.LocalName;
		}
	}
}
