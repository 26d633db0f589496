/*
 * Shows the strains linked to one symptom, loading them by the short name of the StrainsModel
 * bound to the page, and opens a strain page when one is tapped. Rewarded-video handlers are
 * attached while the page is visible and detached when it disappears or a strain is chosen. A
 * reward earned on this page opens the notes editor. A load failure or a missing connection swaps
 * the list for a retry panel, whose button calls the same loader.
 */
using FFImageLoading.Transformations;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using System;
using Xamarin.Forms;
using elvotor.Helpers;
using elvotor.Enum;
using elvotor.Interfaces;
using Plugin.Connectivity;

namespace elvotor
{
    public partial class SymptomTemplate : ContentPage
    {
        /// <summary>
        /// Resolved once per page instance and used only by SaveNote to fetch saved notes.
        /// </summary>
        readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();

        public SymptomTemplate()
        {
            InitializeComponent();
            // Unmeasured views report a negative height, so here the list usually keeps its size
            // until OnAppearing runs this again.
            AdjustListViewHeight();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AdjustListViewHeight();

            // Added on each appearance and removed in OnDisappearing. Without the removal, one
            // reward would run SaveNote once for every earlier appearance.
            CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);

            // Only swaps visibility and does not stop Getinfo, which can still fill the list
            // later.
            if (!CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = true;
                listView.IsVisible = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Runs on every BindingContext change. A null or non-StrainsModel context throws
            // inside Getinfo and shows the retry panel.
            Getinfo();
        }

        private void AdjustListViewHeight()
        {
            //not laid out yet: the list keeps its own height
            if (layout.Height < 0)
                return;
            // For example, a layout height of 600 and an ad height of 50 give the list 550.
            if (Constants.ShowAd)
                listView.HeightRequest = layout.Height - AdView.Height;
            else
                listView.HeightRequest = layout.Height;
        }

        private void Current_OnRewarded(object sender, MTEventArgs e)
        {
            // The ad plugin is shared by the whole app, so a reward earned while another page is
            // on top is ignored here.
            if (GetCurrentPage.CurrentPageType() != typeof(SymptomTemplate))
                return;

            Constants.Rewarded = true;
            SaveNote(null, null);
        }

        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
        }

        async void SaveNote(Object sender, EventArgs e)
        {
            try
            {
                var strainData = (StrainsModel)this.BindingContext;
                var notes = await _firebaseService.GetStrainNotesAsync();
                MyNoteEdit myNoteEdit = new MyNoteEdit();
                AnalyticsHelper.LogEvent(AnalyticsOptions.NoteSelected, AnalyticsOptions.SymptomTemplate, strainData.Shortname);

                // The editor's context is either the matching saved note or the symptom model
                // itself.
                if (notes.Exists(x => x.Shortname == strainData.Shortname))
                {
                    myNoteEdit.BindingContext = notes.Find(x => x.Shortname == strainData.Shortname);
                    await Navigation.PushAsync(myNoteEdit);
                }
                else
                {
                    myNoteEdit.BindingContext = strainData;
                    await Navigation.PushAsync(myNoteEdit);
                }
            }
            catch
            {
                await DisplayAlert("Notes", "There was an issue loading the notes page. Please try again later.", "Ok");
            }
        }

        private void Reload_Clicked(object sender, EventArgs e)
        {
            Getinfo();
            // The list is shown again before loading finishes. If the load fails, the catch block
            // hides it again.
            nointernetstack.IsVisible = false;
            listView.IsVisible = true;
        }

        async void Getinfo()
        {
            try
            {
                var symptom = (StrainsModel)this.BindingContext;
                var symptomStrains = await App.parseManager.GetsymptomStrainAsync(SymptomsTermsList.ParseColumnName(symptom.Shortname));
                listView.ItemsSource =Version5ImageRemover.StrainVersion5ImageRemover(symptomStrains);
                // Only reached on success, so the indicator stays visible after a failure.
                Indicator.IsVisible = false;
            }
            catch (Exception)
            {
                listView.IsVisible = false;
                nointernetstack.IsVisible = true;
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                // Detached before the slow load so a reward during or after navigation cannot open
                // notes. OnAppearing reattaches them on return.
                CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
                CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;

                // A cleared selection yields null here, so strain.name2 throws and the alert
                // shows. The handlers then stay detached until the page appears again.
                var strain = e.SelectedItem as StrainsModel;

                var straintemplatePage = new StrainsTemplate();
                straintemplatePage.BindingContext = await App.parseManager.GetCompleteSelectedStrainDataAsync(strain.name2);

                AnalyticsHelper.LogEvent(AnalyticsOptions.StrainSelected, AnalyticsOptions.SymptomTemplate, strain.name2);

                await Navigation.PushAsync(straintemplatePage);
            }
            catch
            {
                await DisplayAlert("Error", "Try selecting your strain again.", "Ok");
            }
        }
    }
}
