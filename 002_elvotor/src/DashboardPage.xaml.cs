/*
 * Builds a dashboard of strain cards under a loading popup: a strain-of-the-day cell first, then
 * one carousel for each recommendation group. Every card's tap goes to one handler, which opens a
 * detail page for the tapped strain and logs an analytics event. Pull-to-refresh clears the same
 * stack and rebuilds it. The tap handler reads _strainOfTheDay, which SetStrainOfDay fills before
 * any card is added.
 */
using System;
using System.Threading.Tasks;
using Syncfusion.SfChat.XForms;
using Syncfusion.XForms.Graphics;
using elvotor.Controls;
using elvotor.Helpers;
using elvotor.ViewModel;
using Xamarin.Forms;
using elvotor.Enum;
using Rg.Plugins.Popup.Extensions;
using elvotor.Views;

namespace elvotor
{
    public partial class DashboardPage : ContentPage
    {
        StrainsModel _strainOfTheDay;

        public DashboardPage()
        {
            InitializeComponent();
            // Not awaited, so the cards appear after the constructor has returned.
            PopulateDashboard();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async Task PopulateDashboard()
        {
            await Navigation.PushPopupAsync(new LoadingPage());
            try
            {
                // Clearing first keeps a refresh or retry from appending a second set of cards,
                // and leaves the strain-of-the-day cell at the top.
                dashboardStack.Children.Clear();
                await SetStrainOfDay();
                var dashboardRecommendations = await DashboardRecommendation.CalculateSuggestedStrains();

                foreach (var element in dashboardRecommendations)
                {
                    var carouselViewCell = new CarouselViewCell()
                    {
                        ItemSource = element.Value,
                        Title = element.Key,

                    };
                    carouselViewCell.OnCarouselItemTapped += TapGestureRecognizer_Tapped;
                    dashboardStack.Children.Add(carouselViewCell);
                }
            }
            catch (Exception e)
            {
                // Choosing Ok retries recursively; each call pushes and pops its own loading
                // popup.
                if (await DisplayAlert("Oops!", "An error occured when loading the dashboard. Please try again.", "Ok", "Cancel"))
                    await PopulateDashboard();
            }


            await Navigation.PopPopupAsync();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            StrainsModel tappedStrain;
            // Carousel taps pass the TLScrollView, whose SelectedItem is the strain; the
            // strain-of-the-day cell passes itself, so the strain comes from its BindingContext.
            if (sender.GetType() == typeof(TLScrollView))
                tappedStrain = ((TLScrollView)sender).SelectedItem as StrainsModel;
            else
                tappedStrain = ((SingleStrainViewCell)sender).BindingContext as StrainsModel;

            var page = new StrainsTemplate();
            page.BindingContext = tappedStrain;

            // Because the match is by name2, tapping that same strain inside a carousel is also
            // logged as the strain of the day.
            AnalyticsHelper.LogEvent(tappedStrain.name2 == _strainOfTheDay.name2 ? AnalyticsOptions.StrainOfTheDaySelected : AnalyticsOptions.StrainSelected, AnalyticsOptions.DashboardPage, tappedStrain.name2);

            await Navigation.PushAsync(page);
        }

        async Task<bool> SetStrainOfDay()
        {
            _strainOfTheDay = await DashboardRecommendation.SetStrainOfDay();
            var singleStrainViewCell = new SingleStrainViewCell() { ItemSource = _strainOfTheDay };
            var tap_gr = new TapGestureRecognizer();
            tap_gr.Tapped += TapGestureRecognizer_Tapped;
            singleStrainViewCell.GestureRecognizers.Add(tap_gr);

            dashboardStack.Children.Add(singleStrainViewCell);
            return true;
        }


        private async void AIBotIcon_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ElvoTorAssistantPage());
        }

        private async void RefreshView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                RefreshView.IsRefreshing = true;
                await PopulateDashboard();
            }
            catch (Exception) { }
            finally
            {
                // Reset in finally so the spinner stops even when rebuilding fails.
                RefreshView.IsRefreshing = false;
            }
        }
    }
}
