/*
 * Shows a grouped list of strains for the flavor stored in suggestedoil.chosenflavor, loaded
 * through App.parseManager, and opens a strain detail page when an item is picked. The constructor
 * and the reload button both check connectivity before calling getlistinfo. Being offline or a
 * failed load shows the no-internet panel and hides the loading indicator.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using Plugin.Connectivity;
using elvotor.Helpers;
using elvotor.Enum;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlavorStrainPage
    {
        public FlavorStrainPage()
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
            }

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
           
            var item = e.SelectedItem as StrainsModel;
            // Writes the picked strain's name2 into shared state on suggestedoil before the detail
            // page is pushed.
            suggestedoil.GuideObjectID = item.name2;
            StrainsTemplate strain = new StrainsTemplate();
            strain.BindingContext = item;
            AnalyticsHelper.LogEvent(AnalyticsOptions.StrainSelected, AnalyticsOptions.FlavorStrainPage, item.name2);
            await Navigation.PushAsync(strain);
        }

        /// <summary>
        /// Callers don't await this async void method, so the constructor returns before the list
        /// is filled; any load error is caught here and shown as the no-internet panel.
        /// </summary>
        async void getlistinfo()
        {
            try
            {
                Title = suggestedoil.chosenflavor;
                NoIndexlistView.IsVisible = false;
                var strains = await App.parseManager.GetIndexFlavorStrainDataAsync();
                listView.ItemsSource = new ObservableCollection<Grouping<object, StrainsModel>>(strains);
                Indicator.IsVisible = false;
            }
            catch
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
            }
        }

        void Reload_Clicked(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Resets the panels before retrying, because getlistinfo hides the indicator when
                // it finishes but never shows it again.
                nointernetstack.IsVisible = false;
                Indicator.IsVisible = true;
                getlistinfo();
               
            }
            else
            {
                nointernetstack.IsVisible = true;
                Indicator.IsVisible = false;
            }
        }
    }
}
