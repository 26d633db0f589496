/*
 * Returns the visible page's type by walking master-detail, tabbed and navigation pages; any other
 * layout throws NullReferenceException.
 */
using System;

namespace elvotor.Helpers
{
    public class GetCurrentPage
    {
        public static Type CurrentPageType()
        {
            var page = (((Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.MasterDetailPage).Detail as Xamarin.Forms.TabbedPage).CurrentPage as Xamarin.Forms.NavigationPage).CurrentPage;
            return page.GetType();
        }
    }
}
