/*
 * Minimal version until the transformation engine's branch (g-xaml) replaces this file: what a
 * type system found for a name.
 */
namespace UXDivers.Types
{
	class TypeInformation
	{
	}
}
