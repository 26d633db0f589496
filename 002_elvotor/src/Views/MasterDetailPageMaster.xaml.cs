/*
 * Builds the side menu of a master-detail layout: the constructor hides the navigation bar, then
 * fills the menu list with three items and exposes each through a static property.
 */
using System.Collections.Generic;
using elvotor.Interface;
using elvotor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPageMaster : ContentPage
    {
        /// <summary>
        /// These are shared across instances, and each new page replaces all three with new
        /// objects, so references taken earlier stop matching the items in the current list.
        /// </summary>
        public static MasterDetailPageMenuItem Page1 { get; set; }
        public static MasterDetailPageMenuItem Page2 { get; set; }
        public static MasterDetailPageMenuItem Page3 { get; set; }
        public MasterDetailPageMaster()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            CheckUserInfo();
        }

        void CheckUserInfo()
        {
            List<MasterDetailPageMenuItem> menuItems = new List<MasterDetailPageMenuItem>();

            Page1 = new MasterDetailPageMenuItem();
            Page2 = new MasterDetailPageMenuItem();
            Page3 = new MasterDetailPageMenuItem();
            Page1.Title = "Get full access";
            Page1.IconSource = "subscriptionicon.png";
            menuItems.Add(Page1);

            Page2.Title = "Restore existing purchases";
            Page2.IconSource = "restoreicon.png";
            menuItems.Add(Page2);

            // Sign-in state is read only once, when the page is built, so this title stays the
            // same until another page is constructed. This item gets no icon.
            Page3.Title = DependencyService.Get<IFirebaseAuthenticator>().IsSignIn() == true ? "Log Out" : "Log In";
            menuItems.Add(Page3);

            MenuItemsListView.ItemsSource = menuItems;
        }
    }
}
