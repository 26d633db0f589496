/*
 * Lets the user search for strains and save one to their saved list. Typing or pressing search
 * asks App.parseManager for matches and shows them in NoIndexlistView. Picking a result first
 * checks the free save limit unless a purchase is recorded, and may offer an in-app purchase. It
 * then loads the full strain data, rejects duplicates by Shortname, posts the strain through the
 * Firebase service, raises CallbackEvent and pops the page. Connectivity checks swap the search
 * bar for a no-internet panel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Plugin.Connectivity;
using System.Linq;
using Syncfusion.XForms.Chat;
using elvotor.Helpers;
using elvotor.Interfaces;
using elvotor.Enum;

namespace elvotor.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickStrainAddPage : ContentPage
    {
        /// <summary>
        /// Raised only after a successful save, with the string "Strain saved!" as sender and the
        /// selection's event args.
        /// </summary>
        public event EventHandler CallbackEvent;
        IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();

        public QuickStrainAddPage()
        {
            InitializeComponent();
            // Runs again in OnAppearing, so the list height is recomputed each time the page
            // shows.
            AdjustListViewHeight();
        }

        async void DefaultSearchBar_SearchbarTextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var search = MainSearchBar.Text;
                // IsNullOrWhiteSpace alone covers null, empty and whitespace-only text, so the
                // list is hidden without any query.
                if (search == "" || string.IsNullOrWhiteSpace(search) || string.IsNullOrEmpty(search))
                {
                    NoIndexlistView.IsVisible = false;
                    return;
                }
                else
                {
                    NoIndexlistView.IsVisible = true;
                    NoIndexlistView.ItemsSource = await App.parseManager.GetCompleteSingleOilAsync(search);
                }
            }
            catch
            {
                // Any failure from the query hides the list and dismisses the keyboard instead of
                // propagating.
                NoIndexlistView.IsVisible = false;
                MainSearchBar.Unfocus();
            }
        }

        async void DefaultSearchBar_SearchPressed(object sender, TextChangedEventArgs e)
        {
            // The loading popup stays up for the whole search and is popped at the end on both
            // paths, because the catch swallows every exception.
            await Navigation.PushPopupAsync(new LoadingPage());
            try
            {
                var search = MainSearchBar.Text;
                // Only the exact empty string skips the query here, so whitespace-only text is
                // still logged and searched.
                if (search != "")
                {
                    NoIndexlistView.IsVisible = true;
                    AnalyticsHelper.LogEvent(AnalyticsOptions.SearchBar, AnalyticsOptions.QuickStrainAddPage, search);
                    NoIndexlistView.ItemsSource = await App.parseManager.GetCompleteSingleOilAsync(search);
                }
                else
                {
                    NoIndexlistView.IsVisible = false;
                    MainSearchBar.Unfocus();
                }
            }
            catch
            {
                NoIndexlistView.IsVisible = false;
                MainSearchBar.Unfocus();
            }
            await Navigation.PopPopupAsync();
        }

        void AdjustListViewHeight()
        {
            if (Constants.ShowAd)
            {
                // Example: a stack 800 high, a search bar 50 and an ad 60 give a list height of
                // 800 - 50 - 60 = 690.
                NoIndexlistView.HeightRequest = PageStack.Height - MainSearchBar.Height - AdView.Height;
            }
            else
            {
                NoIndexlistView.HeightRequest = PageStack.Height - MainSearchBar.Height;
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var strain = e.SelectedItem as StrainsModel;

            if (!Constants.InAppPurchased)
            {
                //Gets the amount of Strains from the user's Strains folder.
                var currentsavedstrains = await _firebaseService.GetSavedStrainsAsync();

                // A count equal to FreeUsesLimit already blocks the save, so free users can hold
                // at most FreeUsesLimit strains.
                if (currentsavedstrains.Count >= Constants.FreeUsesLimit)
                {
                    // Returns true when the user taps "Upgrade" and false for "Cancel".
                    bool limitReached = await DisplayAlert("Limit Reached", "If you’d like to save more Strains, please upgrade to save unlimited Strains and Notes.", "Upgrade", "Cancel");

                    if (limitReached == false)
                        return;

                    try
                    {
                        await Navigation.PushPopupAsync(new LoadingPage());

                        var purchased = await PurchaseInApp.InAppPurchase();

                        // Only a confirmed purchase falls through to the save below; a declined or
                        // failed purchase, or an exception, returns without saving.
                        if (purchased != true)
                            return;
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    finally
                    {
                        // Runs on every exit from the try, including the early returns, so the
                        // loading popup never stays open.
                        await Navigation.PopPopupAsync();
                    }
                }
            }


            var selectedStrain = new StrainsModel();

            try
            {
                // The list item holds only summary data, so the full record is fetched by name2
                // before saving.
                selectedStrain = await App.parseManager.GetCompleteSelectedStrainDataAsync(strain.name2);
            }
            catch
            {
                await DisplayAlert("Error", "Try selecting your strain again.", "Ok");
                return;
            }

            var currentStrains = await _firebaseService.GetSavedStrainsAsync();
            try
            {
                // Duplicates are detected only by matching Shortname against the freshly fetched
                // saved list.
                var found = currentStrains.Exists(x => x.Shortname == selectedStrain.Shortname);

                if (found)
                {
                    await DisplayAlert("Strain already saved", "This strain is already saved. Select a different strain to save.", "Ok");
                    return;
                }

                RatingManager.ShowRatingCheck();

                // A newly saved strain always starts with a rating of 0.
                selectedStrain.ratingscore = 0;
				await _firebaseService.PostSavedStrainAsync(selectedStrain);

                string callback = "Strain saved!";
                // Raised before PopAsync, so the listener receives the message while this page is
                // still on the stack.
                CallbackEvent?.Invoke(callback, e);
                await Navigation.PopAsync();
            }
            catch
            {
                await DisplayAlert("Error", "There was an issue saving the strain. Please try again later. If the error continues, delete the app and reinstall", "Ok");
                // A failed save still closes the page but does not raise CallbackEvent.
                await Navigation.PopAsync();
            }
        }

        void Reload_Clicked(System.Object sender, System.EventArgs e)
        {
            // The Reload button re-checks connectivity and shows either the search bar or the
            // offline panel, never both.
            if (CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = false;
                MainSearchBar.IsVisible = true;
            }
            else
            {
                nointernetstack.IsVisible = true;
                MainSearchBar.IsVisible = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            AdjustListViewHeight();

            // This only switches to the offline panel; switching back when connected is left to
            // Reload_Clicked.
            if (!CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = true;
                MainSearchBar.IsVisible = false;
            }
        }
    }
}
