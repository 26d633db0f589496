/*
 * Shows a list of strains grouped under the uppercase first letter of each item's name2, and opens
 * a detail page when a strain is tapped. The grouping is set up on the first appearance with a
 * network connection. Without a connection, the no-internet panel is shown, and its reload button
 * retries the same setup. The list height is recomputed on each appearance so it fits beside the
 * optional ad.
 */
using System;
using MarcTron.Plugin;
using MarcTron.Plugin.Controls;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Events;
using Syncfusion.ListView.XForms;
using elvotor.Helpers;
using Xamarin.Forms;

namespace elvotor.Views
{
    public partial class ViewAllStrainsPage : ContentPage
    {
        /// <summary>
        /// Set only after a connected load, so later appearances skip the setup. Offline
        /// appearances leave it false, so the next connected appearance retries.
        /// </summary>
        public bool HasLoaded { get; set; }

        public ViewAllStrainsPage()
        {
            InitializeComponent();
            // Before layout the stack height is negative, so this call can return early;
            // OnAppearing repeats it once sizes are known.
            AdjustListViewHeight();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AdjustListViewHeight();

            if (CrossConnectivity.Current.IsConnected)
            {
                if (HasLoaded == false)
                {
                    await Getcompletelistinfo();
                    HasLoaded = true;
                }
            }
            else
            {
                nointernetstack.IsVisible = true;
            }
        }

        void AdjustListViewHeight()
        {
            //not laid out yet: the list keeps its own height
            if (PageStack.Height < 0)
            {
                return;
            }
            if (Constants.ShowAd)
            {
                // With the ad shown, the list takes the remaining space: a 700-high stack with a
                // 50-high ad gives 650.
                listView.HeightRequest = PageStack.Height - AdView.Height;
            }
        else
            {
                listView.HeightRequest = PageStack.Height;
            }
        }

        public async System.Threading.Tasks.Task<bool> Getcompletelistinfo()
        {
            await Navigation.PushPopupAsync(new LoadingPage());
            try
            {
                // Clearing first keeps a reload from adding a second identical grouping.
                listView.DataSource.GroupDescriptors.Clear();
                listView.DataSource.GroupDescriptors.Add(new GroupDescriptor()
                {
                    PropertyName = "StrainName",
                    KeySelector = (object listItem) =>
                    {
                        var item = listItem as StrainsModel;
                        // The group key is the uppercased first character of name2, so "haze"
                        // falls under 'H'.
                        return Char.ToUpper(item.name2[0]);
                    }
                });
                listView.IsVisible = true;

            }
            catch
            {
                nointernetstack.IsVisible = true;
            }

            // Runs after the try/catch, so the loading popup is removed whether or not grouping
            // failed.
            await Navigation.PopPopupAsync();

            return true;
        }

        async void Reload_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = false;
                await Getcompletelistinfo();
                // Marks the page loaded so the next OnAppearing does not repeat the setup.
                HasLoaded = true;
            }
            else
            {
                nointernetstack.IsVisible = true;
            }
        }

        async void listView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                StrainsModel selectedstrain = e.ItemData as StrainsModel;

                // Full strain data is fetched by name2 before navigating; any failure here shows
                // the alert instead of an empty page.
                StrainsTemplate straintemplatePage = new StrainsTemplate
                {
                    BindingContext = await App.parseManager.GetCompleteSelectedStrainDataAsync(selectedstrain.name2)
                };

                // Logged only after the fetch succeeded, just before the detail page is pushed.
                AnalyticsHelper.LogEvent(Enum.AnalyticsOptions.StrainSelected, Enum.AnalyticsOptions.ViewAllStrainsPage, selectedstrain.name2);

                await Navigation.PushAsync(straintemplatePage);
            }
            catch
            {
                await DisplayAlert("Error", "Try selecting your strain again.", "Ok");
            }
        }
    }
}
