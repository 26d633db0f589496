/*
 * Shows a grouped index of symptoms and a separate flat list of search results, and opens a
 * symptom page when one is tapped. The page loads the index on construction only if a connection
 * exists; otherwise it shows a no-internet panel whose reload button retries the same load. Typing
 * switches to the search list, and clearing the text switches back to the index.
 */
using System;
using System.Collections.ObjectModel;
using elvotor.Enum;
using elvotor.Helpers;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SymptomListPage : ContentPage
    {
        async void SearchButtonPressed(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            try
            {
                var serachedtxt = MainSearchBar.Text;

                // Any non-empty text, even a single space, triggers a server search.
                if (serachedtxt != "")
                {
                    NoIndexlistView.IsVisible = true;
                    listView.IsVisible = false;

                    var symptoms = await App.parseManager.GetSearchSymptomsAsync(serachedtxt);
                    // Guards against stale replies: if "he" is sent, then "hea" is typed before
                    // the "he" results arrive, the text no longer matches, so those older results
                    // are dropped.
                    if (serachedtxt == MainSearchBar.Text)
                        NoIndexlistView.ItemsSource = symptoms;
                }
                else
                {
                    NoIndexlistView.IsVisible = false;
                    listView.IsVisible = true;
                }
            }
            catch
            {
                // A failed search falls back to the index list rather than leaving an empty
                // results view.
                NoIndexlistView.IsVisible = false;
                listView.IsVisible = true;
            }
           
        
        }
        public SymptomListPage()
        {
            InitializeComponent();

            if (!CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;
            }
            else
            {
                getlistinfo();

            }
        }



        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            StrainsModel item = e.SelectedItem as StrainsModel;
            // Clearing the selection below raises this event again with a null item, which this
            // check ignores.
            if (item == null)
                return;
            ((ListView)sender).SelectedItem = null;
        
            // These values are stored on suggestedoil before the page opens, presumably for the
            // template to read.
            suggestedoil.RecommendedOilsID = item.Shortnameraw;
            suggestedoil.GuideObjectID = item.name2;

            var page = new SymptomTemplate();
            page.BindingContext = item;
            AnalyticsHelper.LogEvent(AnalyticsOptions.SymptomSelected, AnalyticsOptions.SymptomListPage, item.Shortname);
            await Navigation.PushAsync(page);
        }
        async void getlistinfo()
        {
            try
            {
                NoIndexlistView.IsVisible = false;



                // On any failure here the catch shows the no-internet panel, even when the cause
                // was not connectivity.
                var grouped = await App.parseManager.GetIndexSymptomsDataAsync();
                listView.ItemsSource = new ObservableCollection<Grouping<object, StrainsModel>>(grouped);

                Indicator.IsVisible = false;
            }
            catch
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
                MainSearchBar.IsVisible = false;
            }
        }
        void Reload_Clicked(object sender, EventArgs e)
        {

            // The panel and search bar are restored before loading, so a second failure shows the
            // panel again.
            if (CrossConnectivity.Current.IsConnected)
            {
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
