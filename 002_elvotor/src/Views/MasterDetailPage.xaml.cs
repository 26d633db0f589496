/*
 * Hosts the app's master-detail shell and turns menu selections into actions: signing out or in by
 * replacing the root page, buying or restoring the in-app purchase, or opening the store rating
 * link. After any handled selection, the menu selection is cleared and the menu is closed.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using elvotor.Helpers;
using elvotor.Interface;
using elvotor.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterDetailPage : Xamarin.Forms.MasterDetailPage
    {
        /// <summary>
        /// The shared Google sign-in client, captured once for use during logout.
        /// </summary>
        private readonly Plugin.GoogleClient.IGoogleClientManager _googleClientManager = Plugin.GoogleClient.CrossGoogleClient.Current;
        public MasterDetailPage()
        {
            InitializeComponent();
            // The subscription is needed because the menu list lives on the master page and raises
            // the selection events.
            MasterPage.MenuItemsListView.ItemSelected += ListView_ItemSelected;
            NavigationPage.SetHasNavigationBar(this, false);
           
        }
      

        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterDetailPageMenuItem;
            // Clearing the selection below raises this event again with a null item, and this
            // check skips it.
            if (item != null)
            {
                switch (item.Title)
                {
                    case "Log Out":
                        // Google sign-out runs only when the Firebase logout reports success, but
                        // the sign-in page replaces the root either way.
                        if (DependencyService.Get<IFirebaseAuthenticator>().Logout())
                        {
                            _googleClientManager.Logout();
                        }
                        App.Current.MainPage = new NavigationPage(new SignInPage());
                        break;
                    case "Log In":
                        App.Current.MainPage = new NavigationPage(new SignInPage());
                        break;
                     case "Get full access":
                        if (await DisplayAlert("Remove Ads", "Remove ads and get full access to all of the app's features.", "Purchase", "Cancel"))
                        {
                            try
                            {
                                await this.Navigation.PushPopupAsync(new LoadingPage());
                                // Leaving the switch here still runs the finally block, so the
                                // loading popup is dismissed on success, failure or exception.
                                if (!await PurchaseInApp.InAppPurchase())
                                {
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                await this.Navigation.PopPopupAsync();
                            }
                        }
                        break;
                    case "Restore existing purchases":
                        await PurchaseInApp.RestorePurchase();
                        break;
                    case "Review us":
                        // Sets the preference flag before opening the external store page.
                        Preferences.Set(Constants.popupversion, true);
                        await Browser.OpenAsync(new Uri(Constants.StoreRateLink), Xamarin.Essentials.BrowserLaunchMode.External);
                        break;
                }
                // Resetting the selection lets the same item be picked again next time.
                MasterPage.MenuItemsListView.SelectedItem = null;
                IsPresented = false;
            }
        }
    }
}
