/*
 * Shows the user's saved strains in a list and marks each one with its rating when the Firebase
 * service holds a positive rating for it. All loading goes through Getlistinfo, which runs when
 * the page appears, on pull-to-refresh and after a delete. Selecting a row opens a StrainsTemplate
 * bound to that strain. The add button opens QuickStrainAddPage, whose callback sends a string as
 * sender that is shown as a toast. The list height leaves room for the ad when ads are on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using elvotor.Enum;
using elvotor.Helpers;
using elvotor.Interfaces;
using elvotor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyStrainsPage : ContentPage
    {
        readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();
        public MyStrainsPage()
        {
            InitializeComponent();
            AdjustListViewHeight();
        }

        async void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // If the selection is null or not a StrainsModel, strain is null and reading name2
                // throws, so the catch shows the retry alert instead.
                StrainsModel strain = e.SelectedItem as StrainsModel;
                StrainsTemplate strainsTemplate = new StrainsTemplate();
                strainsTemplate.BindingContext = strain;

                AnalyticsHelper.LogEvent(AnalyticsOptions.StrainSelected, AnalyticsOptions.MyStrainsPage, strain.name2);
                await Navigation.PushAsync(strainsTemplate);
            }
            catch
            {
                await DisplayAlert("Error", "Try selecting your strain again.", "Ok");
            }
        }


        void AdjustListViewHeight()
        {
            if (Constants.ShowAd)
            {
                // When ads are shown, the ad's height is taken off the list so the ad stays
                // visible below it.
                listView.HeightRequest = PageStack.Height - AdView.Height;
            }
            else
            {
                listView.HeightRequest = PageStack.Height;
            }
        }

        async void DeleteAction(object sender, EventArgs e)
        {
            var strains = await _firebaseService.GetSavedStrainsAsync();
            var menuitem = (MenuItem)sender;
            // Every saved strain whose Shortname equals the menu item's CommandParameter is
            // deleted, so duplicate entries all go.
            foreach (var i in strains)
            {
                if (i.Shortname == menuitem.CommandParameter.ToString())
                {
                    await _firebaseService.DeleteSavedStrainAsync(i);
                }
            }
            listView.BeginRefresh();
            await Getlistinfo();
            listView.EndRefresh();
        }

        private async Task<bool> Getlistinfo()
        {
            try
            {
                var strains = await _firebaseService.GetSavedStrainsAsync();
                var ratings = await _firebaseService.GetStrainRatingsAsync();

                foreach (var strain in strains)
                {
                    // Ratings are matched by name2, and if several share a name only the first is
                    // used.
                    var filteredStrain = ratings.FirstOrDefault(x => x.name2 == strain.name2);
                    if (filteredStrain != null)
                    {
                        // A score of zero or below counts as unrated; for example, a score of 0
                        // sets ratingavailable false and keeps the strain's own ratingscore.
                        if (filteredStrain.ratingscore > 0)
                        {
                            strain.ratingavailable = true;
                            strain.ratingscore = filteredStrain.ratingscore;
                        }
                        else
                        {
                            strain.ratingavailable = false;
                        }
                    }
                    else
                    {
                        strain.ratingavailable = false;
                    }

                }

                listView.ItemsSource = strains;

                return true;

            }
            catch (Exception ex)
            {
                // On any failure the list keeps its previous items and false is returned; no
                // caller checks the result.
                return false;
            }

        }
        async void AddToList_Clicked(object sender, EventArgs e)
        {
            var page = new QuickStrainAddPage();
            // The handler is attached before navigation so the add page can report back when it is
            // done.
            page.CallbackEvent += QuickStrainAddPage_CallbackEvent;
            await Navigation.PushAsync(page);
        }

        async void QuickStrainAddPage_CallbackEvent(object sender, EventArgs e)
        {
            await Task.Delay(200);
            XFToast.ShortMessage((string)sender);

        }

        async void RefreshView_Refreshing(object sender, System.EventArgs e)
        {
            try
            {
                RefreshView.IsRefreshing = true;
                await Getlistinfo();

            }
            catch (Exception ec)
            {

            }
            finally
            {
                // The refresh spinner is cleared even if loading throws.
                RefreshView.IsRefreshing = false;
            }

        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AdjustListViewHeight();
            await Task.Delay(200);
            await Getlistinfo();

        }
    }
}
