/*
 * Contract for orientation-dependent values to compare themselves and produce consistent hash
 * codes.
 */
namespace UXDivers.Gorilla
{
	public interface IOnOrientationValues
	{
		bool IsEqualTo(IOnOrientationValues other);
		int CalculateHashCode();
	}
}
