/*
 * Minimal stand-in until the transformation engine's branch (g-xaml) replaces this file: keeps the
 * type mappings of a client (source type full name to target type full name).
 */
using System.Collections.Generic;

namespace UXDivers.Xaml
{
	class ObjectMappingTransformation : ITransformation
	{
		public ObjectMappingTransformation(Dictionary<string, string> mappings)
		{
			Mappings = mappings;
		}

		public string Name
		{
			get { return "Object Mapping"; }
		}

		public Dictionary<string, string> Mappings { get; private set; }
	}
}
