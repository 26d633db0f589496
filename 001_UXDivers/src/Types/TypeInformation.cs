/*
 * Minimal version until the transformation engine's branch (g-xaml) replaces this file: what a
 * type system found for a name.
 */
namespace UXDivers.Types
{
	class TypeInformation
	{
		public string Name { get; set; }

		public string Namespace { get; set; }

		public string AssemblyName { get; set; }

		public UnavailableReason UnavailableReason { get; set; }
	}
}
