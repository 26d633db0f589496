/*
 * Derives from Xamarin.Forms TableView, adding nothing beyond a constructor that calls the base.
 */
using Xamarin.Forms;

namespace elvotor
{
    public class CustomTableView : TableView
    {
        public CustomTableView() : base()
        {
        }
    }
}
