/*
 * Shows a deduplicated list of recommended strains and swaps between two list views: listView
 * holds that main list, and NoIndexlistView holds search or filter results. On the first
 * appearance with a connection the main list loads once. Without a connection the page shows a
 * no-internet panel and hides the search bar, and the reload button tries again. Searches query
 * App.parseManager, and filters come back from an options page through a callback. Selecting a
 * strain fetches its full data and opens a detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using elvotor.Helpers;
using elvotor.Model;
using elvotor.Enum;
using elvotor.Views;
using System.Threading.Tasks;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StrainListPage : ContentPage
    {
        /// <summary>
        /// Set once the first load call returns, whether or not the list was filled, so later
        /// appearances skip loading; Reload_Clicked loads again regardless of this flag.
        /// </summary>
        public bool HasLoaded { get; set; }
        public List<WACounterModel> PreferenceSelection { get; set; } = new List<WACounterModel>();
        /// <summary>
        /// Holds the last filter choice from the options page and is passed back to it on the next
        /// visit, so earlier selections carry over.
        /// </summary>
        Dictionary<string, List<StrainsModel>> FilterStrainList { get; set; } = new Dictionary<string, List<StrainsModel>>();

        public StrainListPage()
        {
            InitializeComponent();
            // PageStack has no height before layout, so this call returns early and the call in
            // OnAppearing does the sizing.
            AdjustListViewHeight();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            AdjustListViewHeight();
            if (CrossConnectivity.Current.IsConnected)
            {
                if (!HasLoaded)
                {
                    await Getcompletelistinfo();
                    HasLoaded = true;
                }
            }
            else
            {
                nointernetstack.IsVisible = true;
                MainSearchBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Fills the space below the search bar, and below the ad when Constants.ShowAd is set. For
        /// example, 800 - 56 - 50 gives 694 with the ad, or 744 without it.
        /// </summary>
        private void AdjustListViewHeight()
        {
            //not laid out yet: the list keeps its own height
            if (PageStack.Height < 0)
                return;
            if (Constants.ShowAd)
                listView.HeightRequest = PageStack.Height - MainSearchBar.Height - AdView.Height;
            else
                listView.HeightRequest = PageStack.Height - MainSearchBar.Height;
        }

        async void SearchTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var keyword = MainSearchBar.Text;
                // Text that is empty or only whitespace hides the results and brings back the main
                // list.
                if (keyword == "" || string.IsNullOrWhiteSpace(keyword) || string.IsNullOrEmpty(keyword))
                {
                    NoIndexlistView.IsVisible = false;
                    listView.IsVisible = true;
                }
                else
                {
                    NoIndexlistView.IsVisible = true;
                    listView.IsVisible = false;
                    var strains = await App.parseManager.GetCompleteSingleOilAsync(keyword);
                    // Results are shown only if the text is unchanged after the await. A slow
                    // reply for "ab" arriving after "abc" was typed is therefore dropped.
                    if (keyword == MainSearchBar.Text)
                        NoIndexlistView.ItemsSource = strains;
                }
            }
            catch
            {
                NoIndexlistView.IsVisible = false;
                listView.IsVisible = true;
                MainSearchBar.Unfocus();
            }
        }

        async void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                var keyword = MainSearchBar.Text;
                // Only the empty string counts as no search here, and each search is logged with
                // its keyword.
                if (keyword != "")
                {
                    NoIndexlistView.IsVisible = true;
                    listView.IsVisible = false;
                    AnalyticsHelper.LogEvent(AnalyticsOptions.SearchBar, AnalyticsOptions.StrainListPage, keyword);
                    NoIndexlistView.ItemsSource = await App.parseManager.GetCompleteSingleOilAsync(keyword);
                }
                else
                {
                    NoIndexlistView.IsVisible = false;
                    listView.IsVisible = true;
                    MainSearchBar.Unfocus();
                }
            }
            catch
            {
                NoIndexlistView.IsVisible = false;
                listView.IsVisible = true;
                MainSearchBar.Unfocus();
            }
        }

        public async Task<bool> Getcompletelistinfo()
        {
            // On iOS a loading popup covers the load. It is popped after the catch, so it is
            // removed even when loading fails.
            if (Device.RuntimePlatform == "iOS") await Navigation.PushPopupAsync(new LoadingPage());
            try
            {
                listView.ItemsSource = await GetRecommendedStrainList();
                NoIndexlistView.IsVisible = false;
                listView.IsVisible = true;
            }
            catch
            {
                nointernetstack.IsVisible = true;
                MainSearchBar.IsVisible = false;
            }
            if (Device.RuntimePlatform == "iOS") await Navigation.PopPopupAsync();
            return true;
        }

        async Task<List<StrainsModel>> GetRecommendedStrainList()
        {
            // Polls every 250 ms until the shared recommended-strains dictionary has entries, and
            // keeps waiting until other code fills it.
            while (Constants.CurrentRecommendedStrains.Count() == 0)
                await Task.Delay(250);
            // Flattens every list in the dictionary and keeps the first strain for each name2. For
            // example, lists [x, y] and [y, z] yield x, y, z.
            return Constants.CurrentRecommendedStrains.Values.SelectMany(x => x).ToList().GroupBy(p => p.name2).Select(g => g.First()).ToList();
        }


        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                StrainsModel strain = e.SelectedItem as StrainsModel;
                // The detail page is bound to full data fetched by name2. Any failure here,
                // including a missing selection, ends in the alert.
                var straintemplatePage = new StrainsTemplate { BindingContext = await App.parseManager.GetCompleteSelectedStrainDataAsync(strain.name2) };
                AnalyticsHelper.LogEvent(AnalyticsOptions.StrainSelected, AnalyticsOptions.StrainListPage, strain.name2);
                await Navigation.PushAsync(straintemplatePage);
            }
            catch
            {
                await DisplayAlert("Error", "Try selecting your strain again.", "Ok");
            }
        }

        async void Reload_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = false;
                MainSearchBar.IsVisible = true;
                await Getcompletelistinfo();
            }
            else
            {
                nointernetstack.IsVisible = true;
                MainSearchBar.IsVisible = false;
            }
        }

        async void Filter_Clicked(object sender, EventArgs e)
        {
            // The options page receives the current filters and the preference selection, and
            // reports back through CallbackEvent.
            var optionsPage = new StrainListOptionsPage(FilterStrainList);
            optionsPage.CallbackEvent += StrainListOptionsPage_CallbackEvent;
            optionsPage.BindingContext = PreferenceSelection;
            await Navigation.PushAsync(optionsPage);
        }

        void StrainListOptionsPage_CallbackEvent(object sender, EventArgs e)
        {
            // The callback passes the new filter dictionary as the sender; it replaces the stored
            // filters before matching.
            FilterStrainList = (Dictionary<string, List<StrainsModel>>)sender;
            List<StrainsModel> newList = ListMatching.ListStrainMatches(FilterStrainList);
            // Filter names are logged only when at least one filter is chosen.
            if (FilterStrainList.Count() > 0)
            {
                string values = string.Join(", ", FilterStrainList.Keys);
                AnalyticsHelper.LogEvent(AnalyticsOptions.Filters, AnalyticsOptions.StrainListPage, values);
            }
            // With matches, the results list shows them after the image pass; with no matches, the
            // main list is shown again.
            if (newList.Any())
            {
                NoIndexlistView.ItemsSource =
                    Version5ImageRemover.StrainVersion5ImageRemover(newList);
                NoIndexlistView.IsVisible = true;
                listView.IsVisible = false;
            }
            else
            {
                NoIndexlistView.IsVisible = false;
                listView.IsVisible = true;
            }

        }

        async void ViewAllStrains_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ViewAllStrainsPage());
        }

    }

}
