using System.Collections.Generic;
using System.Linq;
using UXDivers.Types;

namespace UXDivers.Xaml
{
	/// <summary>
	/// Replaces each object of a mapped type with an object of the type it maps to, keeping its
	/// properties and children, and declares the new type's namespace once. Both types are written
	/// "Namespace.Type, Assembly" (", Assembly" may be left out); objects of the Xamarin.Forms
	/// namespace are of "Xamarin.Forms.Type, Xamarin.Forms.Core".
	/// </summary>
	internal class ObjectMappingTransformation : IBeforeObjectTransformation
	{
		readonly List<KeyValuePair<TypeInformation, TypeInformation>> _mappings;

		public ObjectMappingTransformation (IDictionary<string, string> mappings)
		{
			_mappings = mappings.Select (m => new KeyValuePair<TypeInformation, TypeInformation> (ParseType (m.Key), ParseType (m.Value))).ToList ();
		}

		public string Name {
			get { return "Object Mapping"; }
		}

		public TransformResult BeforeObject (XamlObject xaml, TransformationState state)
		{
			var ns = xaml.Namespace;
			string clrNamespace, assembly;
			if (ns == null) {
				return TransformResult.Ok;
			} else if (ns.IsFormsNamespace ()) {
				clrNamespace = XamlHelpers.FormsClrNamespace;
				assembly = XamlHelpers.FormsAssemblyName;
			} else if (ns.IsClrNamespaceBased) {
				clrNamespace = ns.Namespace;
				assembly = ns.AssemblyName;
			} else {
				return TransformResult.Ok;
			}

			foreach (var mapping in _mappings) {
				var from = mapping.Key;
				if (from.Name == xaml.Name && from.Namespace == clrNamespace && from.AssemblyName == assembly) {
					var to = mapping.Value;
					var newNs = state.GetNamespace (to.Namespace, to.AssemblyName, true);
					return TransformResult.CreateReplaceObject (state.CloneWithNewNameAndNamespace (xaml, to.Name, newNs));
				}
			}
			return TransformResult.Ok;
		}

		static TypeInformation ParseType (string typeName)
		{
			var comma = typeName.IndexOf (',');
			var fullName = (comma == -1 ? typeName : typeName.Substring (0, comma)).Trim ();
			var assembly = comma == -1 ? null : typeName.Substring (comma + 1).Trim ();
			var dot = fullName.LastIndexOf ('.');
			return new TypeInformation (fullName.Substring (dot + 1), dot == -1 ? string.Empty : fullName.Substring (0, dot), assembly);
		}
	}
}
