/*
 * Shows a grouped list of conditions from the parse manager, lets the user search it by text, and
 * opens a ConditionTemplate for a tapped item. The constructor and the reload button check
 * connectivity, then either load the list or show the no-internet panel. Typing swaps the grouped
 * list for a flat result list, and clearing the text swaps it back.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Connectivity;
using elvotor.Helpers;
using elvotor;
using Parse;
using elvotor.Enum;

namespace elvotor
{
	public partial class ConditionListPage : ContentPage
	{
        private async void SearchButtonPressed(object sender, TextChangedEventArgs e)
        {
            try
            {
                string keyword = MainSearchBar.Text;
                // Empty text ends the search and shows the grouped list again.
                if (keyword != "")
                {
                    NoIndexlistView.IsVisible = true;
                    listView.IsVisible = false;
                    var conditions = await App.parseManager.GetSearchConditionsAsync(keyword);
                    // Results are applied only if the text is unchanged after the await. If "ab"
                    // then "abc" is typed and the "ab" query finishes last, its results are
                    // dropped.
                    if (keyword == MainSearchBar.Text)
                        NoIndexlistView.ItemsSource = conditions;
                }
                else
                {
                    NoIndexlistView.IsVisible = false;
                    listView.IsVisible = true;
                }
            }
            catch (Exception E)
            {
                NoIndexlistView.IsVisible = false;
                listView.IsVisible = true;
            }

          
        }
        public ConditionListPage()
        {
			InitializeComponent();

            if (CrossConnectivity.Current.IsConnected)
            {
                getlistinfo();
            }
            else
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;

            }


        }

        protected override async void OnAppearing()
        {
          
            base.OnAppearing();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as StrainsModel;
            if (item == null)
                return;
            ((ListView)sender).SelectedItem = null;
            var template = new ConditionTemplate();

            template.BindingContext = item;


            AnalyticsHelper.LogEvent(AnalyticsOptions.ConditionSelected, AnalyticsOptions.ConditionListPage, item.Shortname);

            await Navigation.PushAsync(template);

        }
  
        /// <summary>
        /// Callers don't await this, so the constructor returns before data arrives and Indicator
        /// stays visible until the load finishes or fails.
        /// </summary>
        async void getlistinfo()
        {
            try
            {
                NoIndexlistView.IsVisible = false;
                var strainDataCache = await App.parseManager.GetIndexConditionsDataAsync();


                listView.ItemsSource =
                                    new ObservableCollection<Grouping<object, StrainsModel>>(strainDataCache);


                Indicator.IsVisible = false;
            }
            catch (Exception e)
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;
            }
        }
        private void Reload_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Restores the loading state before reloading after an earlier failure.
                nointernetstack.IsVisible = false;
                Indicator.IsVisible = true;
                MainSearchBar.IsVisible = true;
                getlistinfo();
            }
            else
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;
            }
        }
    }
}
