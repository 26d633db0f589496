/*
 * Lets the user search conditions, symptoms and strains by keyword and open a note editor for a
 * chosen result. Typing or pressing search queries the parse manager and fills listView. Picking a
 * row loads the stored strain notes from the Firebase service and pushes MyNoteEdit bound either
 * to the stored note with the same Shortname or to the picked item. When the editor raises its
 * callback, this page pops the top page and re-raises its own CallbackEvent. Rewarded-video
 * handlers are attached while the page is shown, and a reward reopens the editor for SelectedItem.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using Plugin.Connectivity;
using System;
using elvotor.Enum;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
   
    public partial class QuickNoteAddPage : ContentPage
    {
        /// <summary>
        /// Raised after the editor's callback, passing the editor's sender and arguments through
        /// unchanged.
        /// </summary>
        public event EventHandler CallbackEvent;

        /// <summary>
        /// Kept after selection so the reward handler can reopen the editor for the same item.
        /// </summary>
        public StrainsModel SelectedItem { get; set; }

        private readonly Interfaces.IFirebaseService _firebaseService =
            DependencyService.Get<Interfaces.IFirebaseService>();

        public QuickNoteAddPage()
        {
            InitializeComponent();
            // Before layout the page height is negative, so this call normally returns early;
            // OnAppearing repeats it.
            AdjustListViewHeight();
            // Preloads a rewarded video; the closed handler loads the next one.
            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);


        }


        async void DefaultSearchBar_SearchbarTextChanged(object sender, TextChangedEventArgs e){
            try
            {
                var Keyword = MainSearchBar.Text;

                // All three checks reduce to IsNullOrWhiteSpace, so empty or blank text hides the
                // list.
                if (Keyword == "" || string.IsNullOrWhiteSpace(Keyword) || string.IsNullOrEmpty(Keyword))
                    listView.IsVisible = false;
                else
                {
                    listView.IsVisible = true;

                    var results = await App.parseManager.GetConditionsSymptomsStrains(Keyword);
                    // Responses can arrive out of order, so results are shown only if the text is
                    // unchanged. For example, if the user types "ab" and then "abc", a late "ab"
                    // response is dropped.
                    if (Keyword == MainSearchBar.Text)
                        listView.ItemsSource = results;
                }
            }
            catch
            {
                listView.IsVisible = false;
                MainSearchBar.Unfocus();
            }
        }

        /// <summary>
        /// The loading popup covers the whole query and is popped at the end in every path, because
        /// the catch swallows errors.
        /// </summary>
        async void DefaultSearchBar_SearchPressed(object sender, TextChangedEventArgs e){
            /* Onpress search button in keyboard, search bar fill filter by keyword. */
            await Navigation.PushPopupAsync(new LoadingPage());

            try
            {
                var Keyword = MainSearchBar.Text;

                // Only the empty string counts as blank here, so whitespace-only text is still
                // searched and logged.
                if (Keyword != "")
                {
                    listView.IsVisible = true;
                    Helpers.AnalyticsHelper.LogEvent(AnalyticsOptions.SearchBar, AnalyticsOptions.QuickNoteAddPage, Keyword);
                    listView.ItemsSource = await App.parseManager.GetConditionsSymptomsStrains(Keyword);

                }
                else
                {
                    listView.IsVisible = false;
                    MainSearchBar.Unfocus(); // close keyboard
                }
            }
            catch
            {
                listView.IsVisible = false;
                MainSearchBar.Unfocus();
            }

            await Navigation.PopPopupAsync();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            AdjustListViewHeight();
            // Subscribed on each appearance and removed in OnDisappearing, so handlers don't pile
            // up when the page is shown again.
            CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;

            // Going back online later doesn't restore the search bar here; Reload_Clicked does
            // that.
            if (!CrossConnectivity.Current.IsConnected)
            {
                nointernetstack.IsVisible = true;
                MainSearchBar.IsVisible = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
        }

        private void AdjustListViewHeight()
        {
            //not laid out yet: the list keeps its own height
            if (PageStack.Height < 0)
            {
                return;
            }
            if (Constants.ShowAd)
            {
                // Example: PageStack 800, search bar 60 and ad 50 give a list height of 690.
                listView.HeightRequest = PageStack.Height - MainSearchBar.Height - AdView.Height;
            }
            else
            {
                
                listView.HeightRequest = PageStack.Height - MainSearchBar.Height;
            }
        }

        async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
                return;
            SelectedItem = (StrainsModel)e.SelectedItem;
            ((ListView)sender).SelectedItem = null;
            try
            {
                await SaveNote(SelectedItem);

            }
            catch
            {
                await DisplayAlert("Notes","There was an issue loading the notes page. Please try again later.","Ok");

            }
            
        }


        private async System.Threading.Tasks.Task SaveNote(StrainsModel bindingcontext)
        {
            var templist = await _firebaseService.GetStrainNotesAsync();
            MyNoteEdit Noteedit = new MyNoteEdit();
            Noteedit.CallbackEvent += Noteedit_CallbackEvent;

            // A note stored with the same Shortname opens instead of the bare strain, so edits
            // continue the existing note.
            if (templist.Exists(x => x.Shortname == bindingcontext.Shortname))
            {
                Noteedit.BindingContext = templist.Find(x => x.Shortname == bindingcontext.Shortname);
                await Navigation.PushAsync(Noteedit);
            }
            else
            {
                Noteedit.BindingContext = bindingcontext;
                await Navigation.PushAsync(Noteedit);
            }
        }


        private async void Noteedit_CallbackEvent(object sender, EventArgs e)
        {
            // The editor pushed by SaveNote is the top page here, so this pops it before
            // forwarding the event.
            await Navigation.PopAsync();
            CallbackEvent?.Invoke(sender, e);
        }


        void Reload_Clicked(System.Object sender, EventArgs e)
        {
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

        private void Current_OnRewarded(object sender, MTEventArgs e)
        {
            // Only acts when this page is the current one, because the reward events are shared
            // across the app.
            if (Helpers.GetCurrentPage.CurrentPageType() == typeof(QuickNoteAddPage))
            {
                Constants.Rewarded = true;
                // Not awaited, so the handler returns before the editor is pushed.
                SaveNote(SelectedItem);
            }
        }

        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            // Loads the next video so another reward can be offered.
            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
        }
    }
}
