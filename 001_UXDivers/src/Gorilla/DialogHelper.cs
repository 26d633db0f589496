/*
 * Shows alerts on behalf of a view model, through the page it belongs to.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal class DialogHelper
    {
        readonly Page _page;

        public DialogHelper(Page page)
        {
            _page = page;
        }

        public Task DisplayAlert(string title, string message)
        {
            return _page.DisplayAlert(title, message, SR.AlertOkCaption);
        }
    }
}
