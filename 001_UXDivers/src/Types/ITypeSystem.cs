/*
 * Type lookup by name and namespace, optionally narrowed by assembly, plus reasons a type is
 * unavailable.
 */
namespace UXDivers.Types
{
	interface ITypeSystem
	{
		TypeInformation ResolveType(string name, string @namespace);

		TypeInformation ResolveType(string name, string @namespace, string assemblyName);
	}

	enum UnavailableReason
	{
		None,
		AssemblyNotFound,
		TypeNotFound
	}
}
