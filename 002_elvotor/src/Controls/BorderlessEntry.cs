/*
 * An entry drawn without its own border, for use inside framed controls such as WPTextEntry.
 */
using Xamarin.Forms;

namespace elvotor.Controls
{
    public class BorderlessEntry : Entry
    {
    }
}
