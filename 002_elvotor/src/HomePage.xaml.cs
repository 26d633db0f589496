/*
 * Runs the app's home screen: it wires tappable elements to page navigation, may schedule a single
 * rating prompt, manages rewarded-ad event subscriptions, and restores in-app purchases. The
 * constructor reads the stored launch count and sets up gestures. OnAppearing subscribes to the ad
 * events, loads a rewarded video and fades out the start-up indicator. OnDisappearing and most
 * navigation handlers remove those subscriptions through DisableAdEvents. Tapping the title asks
 * for confirmation and then runs WasItemPurchased, which records a found purchase in Preferences.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Linq;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Services;
using Plugin.Connectivity;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using Xamarin.Essentials;
using System.Net.Http;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Runs before the constructor body. The key must already be in
        /// Application.Current.Properties, because the dictionary indexer throws when a key is
        /// missing.
        /// </summary>
        int currentopenedcount = Convert.ToInt32(Application.Current.Properties[Constants.AppOpenedCount]);

        public HomePage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            //If user has rated, we do not prompt again
            bool rated = Application.Current.Properties.ContainsKey(Constants.popupversion) || Preferences.ContainsKey(Constants.popupversion);

            // For example, a launch count of 3 with no stored flag schedules the prompt, while a
            // count of 2 or a stored flag skips it.
            if (currentopenedcount >= 3 && !rated)
            {
                try
                {
                    // The timer fires once, 60 seconds after construction, because its callback
                    // returns false.
                    Device.StartTimer(TimeSpan.FromSeconds(60), () =>
                    {
                        // DisplayAlert and the platform rating call are marshalled onto the UI
                        // thread, because the timer callback may not run there.
                        Device.BeginInvokeOnMainThread(async () =>
                        {

                            if (Device.RuntimePlatform == Device.iOS)
                            {
                                // No Preferences flag is set on this path, so the check in the
                                // constructor depends on what the platform service stores.
                                DependencyService.Get<IAppRating>().PromptRating();


                            }
                            else
                            {
                                try
                                {
                                    // answer is true only for "Ok". "Maybe later" leaves the flag
                                    // unset, so the prompt appears again on a later launch.
                                    bool answer = await DisplayAlert("Love the app?", "Let us know what you think!", "Ok", "Maybe later");
                                    // if clicked, mark AppRated as true
                                    if (answer)
                                    {
                                        // The flag is stored before the store link opens, so a
                                        // failure in Browser.OpenAsync still stops future prompts.
                                        Preferences.Set(Constants.popupversion, true);
                                        // open GooglePlay
                                        await Browser.OpenAsync(new Uri(Constants.AppStoreLink));
                                    }
                                }
                                catch
                                {

                                }

                            }
                        });
                        return false; // True = Repeat again, False = Stop the timer

                    });
                }
                catch (Exception ee)
                {

                }

            }

            mystrainsbutton.GestureRecognizers.Add(new TapGestureRecognizer
            {

                Command = new Command(() => MyStrainsTapped())
            });

            mynotesbutton.GestureRecognizers.Add(new TapGestureRecognizer
            {

                Command = new Command(() => MyNotesTapped())
            });

            symptomsbutton.GestureRecognizers.Add(new TapGestureRecognizer
            {

                Command = new Command(() => SymptomTapped())
            });

            conditionsbutton.GestureRecognizers.Add(new TapGestureRecognizer
            {

                Command = new Command(() => ConditionTapped())
            });

            strainsbutton.GestureRecognizers.Add(new TapGestureRecognizer
            {

                Command = new Command(() => StrainsTapped())
            });

            flavorsbutton.GestureRecognizers.Add(new TapGestureRecognizer
            {

                Command = new Command(() => FlavorsTapped())
            });

            // Tapping the title is the only entry point to the purchase-restore flow.
            title.GestureRecognizers.Add(new TapGestureRecognizer
            {

                Command = new Command(() => Restore())
            });

            // A count of exactly 1 marks the first launch.
            if (currentopenedcount == 1)
            {

                indicatortext.Text = "Welcome!";

            }

        }

        /// <summary>
        /// These subscriptions pair with the removals in OnDisappearing, so each appearance of the
        /// page adds one handler.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);

            // Converts pixels to device-independent units. For example, 1080 px at density 3 gives
            // 360.
            Constants.ScreenWidth = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density;

            // Passing false leaves both indicator stacks hidden after they fade.
            await InitialIndicator(false);

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            DisableAdEvents();
        }

        async void Restore()
        {

            var answer = await DisplayAlert("Restore", "Would you like to restore your in-app purchases?", "Ok", "Cancel");

            if (answer)
            {

                await WasItemPurchased(Constants.InAppProductId);

            }


        }

        async void ConditionTapped()
        {
            // Removes the ad handlers before the push, so a reward that completes while another
            // page is on top does not navigate from here.
            DisableAdEvents();
            ConditionListPage page = new ConditionListPage();
            await Navigation.PushAsync(page);

        }

        async void SymptomTapped()
        {
            DisableAdEvents();
            SymptomListPage page = new SymptomListPage();
            await Navigation.PushAsync(page);

        }



        async void StrainsTapped()
        {
            DisableAdEvents();
            StrainListPage page = new StrainListPage();
            await Navigation.PushAsync(page);

        }

        async void FlavorsTapped()
        {
            DisableAdEvents();
            FlavorsListPage page = new FlavorsListPage();
            await Navigation.PushAsync(page);

        }

        async void MyNotesTapped()
        {
            // This handler leaves the ad handlers attached and relies on OnDisappearing to remove
            // them.
            MyNotesPage page = new MyNotesPage();
            await Navigation.PushAsync(page);

        }

        async void MyStrainsTapped()
        {

            MyStrainsPage page = new MyStrainsPage();
            await Navigation.PushAsync(page);
            // The handlers are removed only after the push has finished.
            DisableAdEvents();


        }

        /// <summary>
        /// Constants.Rewarded is set before the notes page opens, so that page can read the flag.
        /// </summary>
        private async void Current_OnRewarded(object sender, MTEventArgs e)
        {
            //Success in watching video
            Constants.Rewarded = true;
            MyNotesPage page = new MyNotesPage();
            await Navigation.PushAsync(page);
            DisableAdEvents();

        }

        /// <summary>
        /// Reloads right away so another rewarded video is ready the next time one is needed.
        /// </summary>
        private void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            //Reload new ad
            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
        }

        /// <summary>
        /// Returns true only when productId appears among the in-app purchases. A failed
        /// connection, no match, or any exception gives false.
        /// </summary>
        public async System.Threading.Tasks.Task<bool> WasItemPurchased(string productId)
        {
            var billing = Plugin.InAppBilling.CrossInAppBilling.Current;
            try
            {
                // When the connection fails, an alert is shown and the method returns early, yet
                // the finally block still disconnects.
                var connected = await billing.ConnectAsync(true);
                if (!connected)
                {
                    await DisplayAlert("Could not connect", "Please try again later.", "Ok");
                    return false;
                }

                //Get list of purchases
                var purchases = await billing.GetPurchasesAsync(Plugin.InAppBilling.ItemType.InAppPurchase);

                //Check for our particular ProductId
                if (purchases?.Any(p => p.ProductId == productId) == true)
                {
                    //Was purchased
                    Preferences.Set(Constants.InAppProductId, true);
                    // The Preferences key is the product id itself, holding true.
                    await DisplayAlert("Restore Successful", "Your in-app purchase was restored.", "Ok");
                    return true;

                }

                //Nothing found

                await DisplayAlert("No Purchases Found", "There were no in-app purchases found for ElvoTor in your account.", "Ok");
                return false;
            }
            catch (Plugin.InAppBilling.InAppBillingPurchaseException purchaseEx)
            {
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs after every return inside the try block and after either catch block, so
                // the billing connection is always closed.
                await billing.DisconnectAsync();
            }

            // Reached only when an exception was caught, because every path through the try block
            // returns earlier.
            return false;
        }

        /// <summary>
        /// Takes about 1.25 seconds: a 750 ms delay, then stack 2 fades over 250 ms and stack 1
        /// fades over 250 ms, one after the other.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> InitialIndicator(bool show)
        {
            await System.Threading.Tasks.Task.Delay(750);

            //Fade away stack 2 first
            await initializeindicatorstack2.FadeTo(0, 250);

            //Then fade away stack 1
            await initializeindicatorstack1.FadeTo(0, 250);
           

            // With show set to true, the stacks become visible again but stay at opacity 0 after
            // the fades.
            initializeindicatorstack1.IsVisible = show;
            initializeindicatorstack2.IsVisible = show;


            return true;



        }

        /// <summary>
        /// Detaches both handlers that OnAppearing attached, so callers can call it more than once
        /// before the next appearance.
        /// </summary>
        private void DisableAdEvents()
        {

            MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;

        }

    }
}
