// Stand-in of Syncfusion's theme dictionary: a resource dictionary whose merged dictionaries hold the theme keys.
using Xamarin.Forms;

namespace Syncfusion.XForms.Themes
{
    public class SyncfusionThemeDictionary : ResourceDictionary
    {
    }
}
