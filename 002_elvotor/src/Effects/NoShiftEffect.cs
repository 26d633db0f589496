/*
 * Asks the platform to keep the tab bar items from shifting; a platform without such an effect
 * leaves the tabs as they are.
 */
using Xamarin.Forms;

namespace elvotor.Effects
{
    public class NoShiftEffect : RoutingEffect
    {
        public NoShiftEffect() : base("elvotor.NoShiftEffect")
        {
        }
    }
}
