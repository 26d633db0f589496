/*
 * Shows a short toast through the platform's IMessage.
 */
using Xamarin.Forms;

namespace elvotor.Helpers
{
    public static class XFToast
    {
        public static void ShortMessage(string message)
        {
            DependencyService.Get<IMessage>().ShortAlert(message);
        }
    }
}
