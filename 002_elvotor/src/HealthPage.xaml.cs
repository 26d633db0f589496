/*
 * Shows two tabs of grouped lists, symptoms and conditions, fetched through App.parseManager while
 * the device is online, and shows a no-internet panel in place of the tabs otherwise. LoadData
 * fetches symptoms first, then conditions, and a failure in either fetch also shows that panel.
 * Typing in a search bar swaps the grouped list for a flat results list, and clearing the text
 * swaps it back. Selecting a row clears the selection and pushes a detail page bound to that row.
 */
using MarcTron.Plugin;
using MarcTron.Plugin.Controls;
using Parse;
using Plugin.Connectivity;
using Syncfusion.XForms.TabView;
using System;
using System.Collections.ObjectModel;
using elvotor.Enum;
using elvotor.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace elvotor
{
    public partial class HealthPage : ContentPage
    {

        public HealthPage()
        {
            InitializeComponent();

            // LoadData is async void and not awaited, so the page is built first and the lists
            // fill in when the fetches finish.
            LoadData();
        }


        public async void LoadData()
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                await GetSymptomList();
                await GetConditionList();
            }
            else
            {
                nointernetstack.IsVisible = true;
                tabView.IsVisible = false;
            }

            // The lists are sized to their stack layout minus the search bar; when offline this
            // runs at once, since no fetch is awaited.
            conditionListView.HeightRequest = conditionStackLayout.Height - conditionSearchbar.Height;
            symptomListView.HeightRequest = symptomsStackLayout.Height - symptomSearchbar.Height;
        }
        private async void ConditionSearchButtonPressed(object sender, TextChangedEventArgs e)
        {
            try
            {
                var keyword = conditionSearchbar.Text;
                // Empty text restores the grouped index list and hides the results list.
                if (keyword != "")
                {
                    conditionNoIndexlistView.IsVisible = true;
                    conditionListView.IsVisible = false;
                    var conditions = await App.parseManager.GetSearchConditionsAsync(keyword);
                    // Results are shown only if the text has not changed during the await: after
                    // typing "he" then "hea", a late reply for "he" no longer matches and is
                    // dropped.
                    if (keyword == conditionSearchbar.Text)
                        conditionNoIndexlistView.ItemsSource = conditions;
                }
                else
                {
                    conditionNoIndexlistView.IsVisible = false;
                    conditionListView.IsVisible = true;
                }
            }
            catch
            {
                // Any search failure falls back to the grouped index list.
                conditionNoIndexlistView.IsVisible = false;
                conditionListView.IsVisible = true;
            }

        }
        private async void OnConditionItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as StrainsModel;
            // Setting SelectedItem to null below raises this handler again with a null item, which
            // returns here.
            if (item == null)
                return;
            ((ListView)sender).SelectedItem = null;
            ConditionTemplate conditionTemplate = new ConditionTemplate();
            conditionTemplate.BindingContext = item;
            // The item's Shortname is sent as the analytics value.
            AnalyticsHelper.LogEvent(AnalyticsOptions.ConditionSelected, AnalyticsOptions.HealthPage, item.Shortname);
            await Navigation.PushAsync(conditionTemplate);
        }
        private async System.Threading.Tasks.Task GetConditionList()
        {
            try
            {
                conditionNoIndexlistView.IsVisible = false;
                var list = await App.parseManager.GetIndexConditionsDataAsync();
                conditionListView.ItemsSource = new ObservableCollection<Grouping<object, StrainsModel>>(list);
            }

            catch
            {
                // Any failure of the index fetch shows the same panel as having no connection.
                nointernetstack.IsVisible = true;
                tabView.IsVisible = false;
            }
        }

        private async void Reload_Clicked(object sender, EventArgs e)
        {
            // Connectivity is checked again; the tabs are shown before reloading, and a failed
            // fetch inside LoadData can hide them again.
            if (CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = false;
                tabView.IsVisible = true;
                LoadData();
            }
            else
            {
                nointernetstack.IsVisible = true;
                tabView.IsVisible = false;
            }

        }
        private async void SymptomSearchButtonPressed(object sender, TextChangedEventArgs e)
        {
            try
            {
                var keyword = symptomSearchbar.Text;
                if (keyword != "")
                {
                    symptomNoIndexlistView.IsVisible = true;
                    symptomListView.IsVisible = false;
                    // This handler runs on each text change, so each keystroke that leaves text
                    // logs one analytics event with the current keyword.
                    AnalyticsHelper.LogEvent(AnalyticsOptions.SymptomSearchBar, AnalyticsOptions.HealthPage, keyword);
                    var symptoms = await App.parseManager.GetSearchSymptomsAsync(keyword);
                    if (keyword == symptomSearchbar.Text)
                        symptomNoIndexlistView.ItemsSource = symptoms;
                }
                else
                {
                    symptomNoIndexlistView.IsVisible = false;
                    symptomListView.IsVisible = true;
                }
            }
            catch
            {
                symptomNoIndexlistView.IsVisible = false;
                symptomListView.IsVisible = true;
            }

        }
        private async void OnSymptomItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as StrainsModel;
            if (item == null)
                return;
            ((ListView)sender).SelectedItem = null;

            // The selected item's Shortnameraw and name2 are stored on suggestedoil before the
            // symptom page is created and pushed.
            suggestedoil.RecommendedOilsID = item.Shortnameraw;
            suggestedoil.GuideObjectID = item.name2;

            SymptomTemplate symptomTemplate = new SymptomTemplate();
            symptomTemplate.BindingContext = item;
            AnalyticsHelper.LogEvent(AnalyticsOptions.SymptomSelected, AnalyticsOptions.HealthPage, item.Shortname);
            await Navigation.PushAsync(symptomTemplate);
        }
        private async System.Threading.Tasks.Task GetSymptomList()
        {
            try
            {
                // The results list is hidden so the grouped index shows once loaded.
                symptomNoIndexlistView.IsVisible = false;
                var list = await App.parseManager.GetIndexSymptomsDataAsync();
                // The grouped result is wrapped in an ObservableCollection of Grouping items, one
                // per group header, for the grouped ListView.
                symptomListView.ItemsSource = new ObservableCollection<Grouping<object, StrainsModel>>(list);
            }

            catch
            {
                nointernetstack.IsVisible = true;
                tabView.IsVisible = false;
            }
        }
    }
}
