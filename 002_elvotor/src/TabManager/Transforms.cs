/*
 * Attached settings for the tabs of NavigationTabbedPage: HideTitle asks the platform to show a
 * tab by its icon alone.
 */
using Xamarin.Forms;

namespace elvotor.TabManager
{
    public static class Transforms
    {
        public static readonly BindableProperty HideTitleProperty = BindableProperty.CreateAttached("HideTitle", typeof(bool), typeof(Transforms), false);

        public static bool GetHideTitle(BindableObject view)
        {
            return (bool)view.GetValue(HideTitleProperty);
        }

        public static void SetHideTitle(BindableObject view, bool value)
        {
            view.SetValue(HideTitleProperty, value);
        }
    }
}
