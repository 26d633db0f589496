/*
 * Shows one strain, taken from the page's BindingContext as a StrainsModel, with its header image,
 * joined description text, save and share icons and a star rating. When the binding changes, it
 * sizes the header and appends a description cell. On appearing, it subscribes to the static
 * rewarded-ad events and reads the bookmark and rating state from the service. On disappearing, it
 * removes those ad handlers. Saving toggles the stored entry and, for users who have not made the
 * in-app purchase, is capped by a free-use limit with an upgrade prompt. Rating changes are posted
 * after a short delay, and a rewarded ad opens the note editor.
 */
using System;
using System.Collections.Generic;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using elvotor.Helpers;
using elvotor.Interfaces;
using elvotor.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using System.Threading.Tasks;

namespace elvotor
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class StrainsTemplate : ContentPage
    {
        /// <summary>
        /// Only Handle_RatingChanged sets this, so it holds the last value posted from this page
        /// and starts at 0.
        /// </summary>
        double CurrentRating { get; set; }
        /// <summary>
        /// Resolved once per page instance; every read and write of saved strains, notes and
        /// ratings goes through it.
        /// </summary>
        readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();
        public StrainsTemplate()
        {
            InitializeComponent();
            
            // Handle_Error clears these recognizers, so the preview can only open while the real
            // image is shown.
            OverviewHeader.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    PreviewImage();
                })
            });
            share.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    Share_Clicked();
                })
            });
            save.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    SaveStrain();
                })
            });
            
            
            // Star size scales with screen width, for example 330 / 11 = 30, with the cast
            // dropping any fraction; this needs MainPage to already have a measured width.
            rating.ItemSize = (int)(Application.Current.MainPage.Width / 11);
            // Preloads a rewarded video here, and Current_OnRewardedVideoAdClosed loads the next
            // one.
            MarcTron.Plugin.CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // These handlers go on the static plugin instance and are removed in OnDisappearing,
            // so a hidden page is not called and repeat visits do not stack duplicate handlers.
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
            // Both reads cast BindingContext to StrainsModel, so the context must be set before
            // the page appears; the bookmark icon is set before the rating is read.
            await CheckIsBookmarked();
            await CheckRating();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
        }


        protected override async void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context casts to null, and then the first member access in SetupImageSize
            // throws.
            var binding = (StrainsModel)BindingContext;
            
            SetupImageSize(binding);
            // The nine description fields are kept in this order, and null or empty ones are
            // skipped in the loop below.
            List<string> Descriptions = new List<string>();
            Descriptions.Add(binding.description1);
            Descriptions.Add(binding.description2);
            Descriptions.Add(binding.description3);
            Descriptions.Add(binding.description4);
            Descriptions.Add(binding.description5);
            Descriptions.Add(binding.description6);
            Descriptions.Add(binding.description7);
            Descriptions.Add(binding.description8);
            Descriptions.Add(binding.description9);

            string text = string.Empty;
            foreach (string item in Descriptions)
            {
                if (!String.IsNullOrEmpty(item))
                {
                    // Each kept description is followed by two newlines, so paragraphs are split
                    // by a blank line and the text ends with one.
                    text += item + Environment.NewLine + Environment.NewLine;
                }
            }
            // A cell is added only when at least one description has text; each binding change
            // appends another cell without removing earlier ones.
            if (!String.IsNullOrEmpty(text))
            {
                var stack = new StackLayout()
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(20, 10, 20, 20),
                    Children =
                {
                    new Label () { Text = "Description", FontSize=17, BackgroundColor=Color.White, TextColor=Color.Black },
                    new Label () { TextColor = Color.Gray, Text = text,  VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.White,FontSize=15 }
                }
                };
                var cell = new ViewCell()
                {
                    View = stack
                };
                TableViewSection.Add(cell);
            }
            
        }





        private void SetupImageSize(StrainsModel strain)
        {
            // The header shows only when version is not 5 and an image exists; for example, width
            // 375 gives a header of 150 and an image of 170. Otherwise both collapse to 0.
            if (strain.version != 5 && strain.image != null)
            {
                var width = Application.Current.MainPage.Width / 2.5;
                OverviewHeader.HeightRequest = width;
                image.HeightRequest = width + 20;
            }
            else
            {
                OverviewHeader.HeightRequest = 0;
                image.HeightRequest = 0;
            }
        }

        private async void SaveStrain()
        {
            var bindingcontext = (StrainsModel)BindingContext;
            
            // The icon flips at once for feedback, and the branches below set its final state
            // after the stored list is read.
            save.Source = save.Source.ToString().Contains("saveicon.png")
                ? "saveicon_filled.png" : "saveicon.png";
            
            // This list decides whether the tap removes the strain or adds it; entries are matched
            // by Shortname.
            var savedStrains = await _firebaseService.GetSavedStrainsAsync();
          
            try
            {
                //Toggle between saved state
                if(savedStrains.Exists(x => x.Shortname == bindingcontext.Shortname))
                {
                    save.Source = "saveicon.png";
                    // Deletes the stored entry found by Shortname, not the page's own object.
                    await _firebaseService.DeleteSavedStrainAsync(savedStrains.Find(x => x.Shortname == bindingcontext.Shortname));
                    
                    return;
                }
                RatingManager.ShowRatingCheck();
                save.Source = "saveicon_filled.png";
                bindingcontext.ratingscore = 0;    //For saved ratings list, this is the rating of the strain
                                                   //If not an in app purchase, we prompt for the purchase, otherwise we just make the purchase

                if (!Constants.InAppPurchased)
                {
                    var existingNotes = await _firebaseService.GetSavedStrainsAsync();
                    // Users without the purchase may save while the count is below FreeUsesLimit;
                    // for example, with a limit of 3 and 3 saved, the alert is shown.
                    if(existingNotes.Count >= Constants.FreeUsesLimit)
                    {
                        var response = await DisplayAlert("Limit Reached", "If you’d like to save more Strains, please upgrade to save unlimited Strains and Notes.", "Upgrade", "Cancel");
                        if (response)
                        {
                            try
                            {
                                // The loading popup covers the purchase flow, and the finally
                                // block pops it whether the purchase succeeds, fails or throws,
                                // including on the early returns.
                                await Navigation.PushPopupAsync(new LoadingPage());
                                // A successful purchase falls through to the post at the end of
                                // the try.
                                if (!await PurchaseInApp.InAppPurchase())
                                {
                                    save.Source = "saveicon.png";
#pragma warning disable CA1031 // Do not catch general exception types
                                    return;
#pragma warning restore CA1031 // Do not catch general exception types
                                }
                            }
                            catch (Exception)
                            {
                                save.Source = "saveicon.png";
                                return;
                            }
                            finally
                            {
                                await Navigation.PopPopupAsync();
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
                // Reached when the purchase was made, the user is under the limit, or the upgrade
                // just succeeded.
                await _firebaseService.PostSavedStrainAsync(bindingcontext);
            }
            catch
            {
                // Any failure inside the try lands here, and the icon keeps whatever state was
                // last set.
                await DisplayAlert("Error","There was an issue saving the strain. Please try again later. If the error continues, delete the app and reinstall","Ok");
            }
            return;
        }
        

        /// <summary>
        /// Matches the icon to the stored state; it always returns true, so the result only lets
        /// OnAppearing await it.
        /// </summary>
        private async Task<bool> CheckIsBookmarked()
        {
            
            var bindingcontext = (StrainsModel)BindingContext;
            var savedStrains = await _firebaseService.GetSavedStrainsAsync();
            if (savedStrains.Exists(x => x.Shortname == bindingcontext.Shortname))
            {
                save.Source = "saveicon_filled.png";
            }
            else
            {
                save.Source = "saveicon.png";
            }
#pragma warning disable CA1062 // Validate arguments of public methods
            return true;
#pragma warning restore CA1062 // Validate arguments of public methods
        }

        /// <summary>
        /// Has an event-handler signature but never reads its arguments, so Current_OnRewarded can
        /// call it with nulls.
        /// </summary>
        private async void SaveNote(object sender, EventArgs e)
        {
            try
            {
                var bindingcontext = (StrainsModel)BindingContext;
                List<StrainsModel> notes = await _firebaseService.GetStrainNotesAsync();
                var editpage = new MyNoteEdit();

                //If note exists, we send it to the edit page, otherwise send strainsmodel
                if (notes.Exists(x => x.Shortname == bindingcontext.Shortname))
                {
                    // An existing note opens with its stored content, so editing does not start
                    // from the bare strain.
                    editpage.BindingContext = notes.Find(x => x.Shortname == bindingcontext.Shortname);
                    await Navigation.PushAsync(editpage);
                    return;
                }
                else
                {
                    editpage.BindingContext = bindingcontext;
                    await Navigation.PushAsync(editpage);
                    return;
                }
            }
            catch
            {
                await DisplayAlert("Notes", "There was an issue loading the notes page. Please try again later.", "Ok");
            }
        }

        /// <summary>
        /// Raised after a reward is granted, just before the note editor opens.
        /// </summary>
        public event EventHandler CallbackEvent;
        private void Current_OnRewarded(object sender, MTEventArgs e)
        {
            //Check if page in use
            if (GetCurrentPage.CurrentPageType() != typeof(elvotor.StrainsTemplate))
                return;
            // A global flag, visible to code outside this page.
            Constants.Rewarded = true;
            CallbackEvent?.Invoke(this, EventArgs.Empty);
            SaveNote(null, null);
        }

        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            // Queues the next rewarded video so a later reward can be shown.
            MarcTron.Plugin.CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
        }



        private async void Share_Clicked()
        {
            var bindingcontext = (StrainsModel)this.BindingContext;
            // The shared link is the app store constant, and the strain appears only by Shortname
            // in the text and title.
            var url = Constants.AppStoreLink;
            //Share strain by name =shortname
            await Share.RequestAsync(new ShareTextRequest
            {
                Uri = url,
                Text = $"Check out the strain {bindingcontext.Shortname} on ElvoTor!",
                Title = bindingcontext.Shortname
            });
        }

        private async void PreviewImage()
        {
            var bindingcontext = (StrainsModel)BindingContext;
            ImagePreviewPopupPage popup = new ImagePreviewPopupPage();
            // The popup binds to the same StrainsModel instance as this page.
            popup.BindingContext = bindingcontext;
            await PopupNavigation.Instance.PushAsync(popup);
        }

        void Handle_Error(object sender, FFImageLoading.Forms.CachedImageEvents.ErrorEventArgs e)
        {
#pragma warning disable CA1031 // Do not catch general exception types
            // The fallback size is 40 below the normal header; for example, width 375 gives 150 -
            // 40 = 110 for both views.
            var width = Application.Current.MainPage.Width / 2.5;
            image.HeightRequest = width-40;
            image.Source = "noimage.png";
            OverviewHeader.HeightRequest = width -40;
            
            // The aspect change is queued onto the main thread and applies after this handler
            // returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                image.Aspect = Aspect.AspectFit;
            });
            
            // Removes the tap so the placeholder image cannot open a preview.
            OverviewHeader.GestureRecognizers.Clear();
#pragma warning restore CA1031 // Do not catch general exception types
        }

        async void Handle_RatingChanged(object sender, Syncfusion.SfRating.XForms.ValueEventArgs e)
        {
            
            // After the wait, the control's current value is read rather than e.Value. For
            // example, quick changes to 2 then 4 both wake seeing 4: the first posts it, and the
            // second finds it equal to CurrentRating and skips.
            await Task.Delay(1000);
            var strain = (StrainsModel)BindingContext;
            if (rating.Value != CurrentRating)
            {
                CurrentRating = rating.Value;
                strain.ratingscore = rating.Value;
                await _firebaseService.PostStrainRatingAsync(strain);
                
            }
        }
        private async Task<bool> CheckRating()
        {
            var strain = (StrainsModel)BindingContext;
            // The rating is looked up by name2, while saves and notes match by Shortname; the
            // value is written to the control, not to CurrentRating.
            var ratingInServer = await _firebaseService.GetStrainRatingAsync(strain.name2);
            rating.Value = ratingInServer;
#pragma warning disable CA1062 // Validate arguments of public methods
            return true;
#pragma warning restore CA1062 // Validate arguments of public methods

        }
        
    }
}
