/*
 * Shows the loading popup while work runs, and takes it away again.
 */
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using elvotor.Views;

namespace elvotor.Helpers
{
    public static class LoadingManager
    {
        public static Task IsLoading(bool isLoading)
        {
            if (isLoading)
            {
                return PopupNavigation.Instance.PushAsync(new LoadingPage());
            }
            return PopupNavigation.Instance.PopAsync();
        }
    }
}
