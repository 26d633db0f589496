/*
 * Shows a grouped list of flavors fetched through App.parseManager and swaps to a second list for
 * search results. The constructor loads the list only when a connection is present. Otherwise, or
 * when loading fails, it shows a no-internet panel that Reload_Clicked can retry. Picking a flavor
 * records its Shortname and opens a FlavorStrainPage bound to it.
 */
using MarcTron.Plugin;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace elvotor
{
    public partial class FlavorsListPage : ContentPage
    {
        /// <summary>
        /// Wired to text changes, so every edit that leaves non-empty text runs a new search fetch,
        /// while clearing the text shows the index list again.
        /// </summary>
        private async void SearchButtonPressed(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Get the search text and switch to the search results list.
                string searchText = MainSearchBar.Text;
                if (searchText != "")
                {
                    NoIndexlistView.IsVisible = true;
                    listView.IsVisible = false;
                    // Log Event
                    Helpers.AnalyticsHelper.LogEvent(Enum.AnalyticsOptions.SearchBar, Enum.AnalyticsOptions.FlavorListPage, searchText);
                    NoIndexlistView.ItemsSource = await App.parseManager.GetSearchFlavorDataAsync(searchText);
                }
                else
                {
                    NoIndexlistView.IsVisible = false;
                    listView.IsVisible = true;
                }
            }
            catch
            {
                // Any failure, including a failed fetch, falls back to the index list.
                NoIndexlistView.IsVisible = false;
                listView.IsVisible = true;
            }
        }
            
        public FlavorsListPage()
        {
            InitializeComponent();
            
            // When offline, getlistinfo is never called, so listView stays empty until
            // Reload_Clicked succeeds.
            if(CrossConnectivity.Current.IsConnected==false)
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;

            }
            else
            {
            // getlistinfo is async void, so the constructor returns before data arrives and
            // Indicator stays visible until the load ends.
            getlistinfo();

            }

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var flavor = e.SelectedItem as StrainsModel;
            if (flavor == null)
                return;

            // Set before navigation so the value is in place when FlavorStrainPage opens.
            suggestedoil.chosenflavor = flavor.Shortname;

            FlavorStrainPage _page = new FlavorStrainPage
            {
                BindingContext = flavor
            };

            await Navigation.PushAsync(_page);
        }
        async void getlistinfo()
        {

            try { 
            NoIndexlistView.IsVisible = false;

            var listInfo = await App.parseManager.GetIndexFlavorsDataAsync();
         
            listView.ItemsSource = new ObservableCollection<Grouping<object, StrainsModel>>(listInfo);
            Indicator.IsVisible = false;
            }
            catch
            {
                // A failed load shows the same panel as having no connection.
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;
            }

        }

        void Reload_Clicked(object sender, EventArgs e)
        {

            if (CrossConnectivity.Current.IsConnected == false)
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;
            }
            else
            {
                // Brings back the spinner and search bar, which getlistinfo hides again whether
                // the load succeeds or fails.
                nointernetstack.IsVisible = false;
                Indicator.IsVisible = true;
                MainSearchBar.IsVisible = true;
                getlistinfo();

              
            }
        }
    }
}
