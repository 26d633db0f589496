/*
 * Popup page, built in code, that says strain rating is unavailable, shows a read-only five-star
 * control and offers a close button. Closing copies the strain in BindingContext into a new
 * StrainsModel and adds the rating state. It posts the copy through the Firebase service resolved
 * at construction, then pops the popup. Free users at or over the saved-strain limit must first
 * accept an upgrade and complete a purchase, or the save is skipped, though the popup still
 * closes. BindingContext must be a StrainsModel before the button is pressed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.ComponentModel;
using Syncfusion.SfRating.XForms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using elvotor.Views;

namespace elvotor
{
    public class StrainRatingManager : PopupPage
    {
        /// <summary>
        /// Resolved once per page from the dependency service; both the saved-strain count and the
        /// save go through it.
        /// </summary>
        readonly elvotor.Interfaces.IFirebaseService _firebaseService = DependencyService.Get<elvotor.Interfaces.IFirebaseService>();
        /// <summary>
        /// Public field; savetodatabase stores its Value as the saved ratingscore.
        /// </summary>
        public SfRating strainrate;
        public bool strainisrated;
        public StrainRatingManager()
        {
            var closeButton = new Button
            {
                Text = "Got it",

            };
            closeButton.FontSize = 18;
            closeButton.TextColor = Color.FromHex(Constants.ColorAccent);
            closeButton.VerticalOptions = LayoutOptions.End;
            closeButton.BackgroundColor = Color.White;
            closeButton.Margin = 10;

            // The only handler attached here; it saves with strainisrated set to false and then
            // closes.
            closeButton.Clicked += BtnCloseOnClicked;


            var defualtRatingSettings = new SfRatingSettings();
            defualtRatingSettings.RatedFill = Color.Gold;
            defualtRatingSettings.UnRatedFill = Color.LightGray;
            defualtRatingSettings.RatedStroke = Color.White;
            defualtRatingSettings.UnRatedStroke = Color.White;

            var starrate = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
            };


            // ItemSize is one twelfth of the main page width, truncated to int, so a width of 360
            // gives 30; ReadOnly stops the user from changing the value.
            strainrate = new SfRating
            {
                ItemCount = 5,
                Precision = Precision.Standard,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                ItemSize = (int)(Application.Current.MainPage.Width / 12),
                ReadOnly = true,
                RatingSettings = defualtRatingSettings
            };

            var popuplayout = new StackLayout
            {
                Children = {
                new Label()
                {
                    TextColor=Color.Black,
                    FontSize = 22,
                    Text="The strain rating feature is not available in this version. Download the full version to use this feature.",
                    VerticalOptions=LayoutOptions.CenterAndExpand,
                    HorizontalOptions=LayoutOptions.Center,
                    Margin=10,
                    HorizontalTextAlignment=TextAlignment.Center,
                    VerticalTextAlignment=TextAlignment.Center
                },
                strainrate,
                closeButton
                }
            };

            popuplayout.BackgroundColor = Color.White;
            // The card is sized from the main page at 80% of its width and 45% of its height, so
            // 360 by 640 gives 288 by 288.
            popuplayout.WidthRequest = (Application.Current.MainPage.Width) * 0.8;
            popuplayout.HeightRequest = (Application.Current.MainPage.Height) * 0.45;
            popuplayout.VerticalOptions = LayoutOptions.CenterAndExpand;
            popuplayout.HorizontalOptions = LayoutOptions.Center;

            // The card sits inside a transparent, centred stack, so the area around it stays
            // transparent.
            starrate.Children.Add(popuplayout);

            this.Content = starrate;
        }
        private async void BtnCloseOnClicked(object sender, EventArgs eventArgs)
        {
            //save rating and close... 
            strainisrated = false;
            // The save runs before the pop, so the popup stays open during the limit prompt and
            // the purchase flow; it pops even when the save was skipped.
            await savetodatabase();
            await PopupNavigation.PopAsync(true);
        }

        private async void BtnRateOnClicked(object sender, EventArgs eventArgs)
        {
            strainisrated = true;
            await savetodatabase();
            await PopupNavigation.PopAsync(true);
        }
        private async System.Threading.Tasks.Task savetodatabase()
        {
            // Direct cast: a BindingContext that is not a StrainsModel throws
            // InvalidCastException, and a null one throws NullReferenceException on the next line.
            StrainsModel strainmodel = (StrainsModel)BindingContext;
            // Copies field by field into a fresh object; fields not listed here, such as
            // Shortnameraw, StrainType, AdUnitId and DateCreated, stay at their defaults.
            StrainsModel savedStrain = new StrainsModel();
            savedStrain.Shortname = strainmodel.Shortname;
            savedStrain.image = strainmodel.image;
            savedStrain.name2 = strainmodel.name2;
            savedStrain.straininfo = strainmodel.straininfo;
            savedStrain.generalInfo = strainmodel.generalInfo;
            savedStrain.descriptionsource = strainmodel.descriptionsource;
            savedStrain.seedinfo = strainmodel.seedinfo;
            savedStrain.description1 = strainmodel.description1;
            savedStrain.description2 = strainmodel.description2;
            savedStrain.description3 = strainmodel.description3;
            savedStrain.description4 = strainmodel.description4;
            savedStrain.description5 = strainmodel.description5;
            savedStrain.description6 = strainmodel.description6;
            savedStrain.description7 = strainmodel.description7;
            savedStrain.description8 = strainmodel.description8;
            savedStrain.description9 = strainmodel.description9;
            savedStrain.conditions = strainmodel.conditions;
            savedStrain.symptoms = strainmodel.symptoms;
            savedStrain.effects = strainmodel.effects;
            savedStrain.flavors = strainmodel.flavors;
            savedStrain.conditionsisvisible = strainmodel.conditionsisvisible;
            savedStrain.symptomsisvisible = strainmodel.symptomsisvisible;
            savedStrain.effectsisvisible = strainmodel.effectsisvisible;
            savedStrain.flavorsisvisible = strainmodel.flavorsisvisible;
            savedStrain.version = strainmodel.version;
            savedStrain.Notes = strainmodel.Notes;
            savedStrain.Group = strainmodel.Group;
            // The rating state comes from this page, not from the source model.
            savedStrain.ratingavailable = strainisrated;
            savedStrain.ratingscore = strainrate.Value;

            // The limit applies only without the purchase, and the count covers strains already
            // saved, so with a limit of 10 the eleventh save prompts because 10 >= 10.
            if (!Constants.InAppPurchased)
            {
                var strainscount = await _firebaseService.GetSavedStrainsAsync();
                int finalcount = strainscount.Count;
                if (finalcount >= Constants.FreeUsesLimit)
                {
                    bool answer = await DisplayAlert("Limit Reached", "If you’d like to save more Strains, please upgrade to save unlimited Strains and Notes.", "Upgrade", "Cancel");
                    // Cancel ends here without posting, and the caller still closes the popup.
                    if (answer == false) { return; }
                    //if true, show in app purchase.
                    try
                    {
                        // A loading popup covers the purchase; the finally block removes it on
                        // every exit from the try, including the early return when the purchase
                        // fails.
                        await Navigation.PushPopupAsync(new LoadingPage(), true);
                        var upgradecheck = await Helpers.PurchaseInApp.InAppPurchase();
                        if (upgradecheck)
                        {
                            //successful ad removal
                        }
                        else
                        {
                            return;
                        }
                    }
                    catch (Exception)
                    {

                    }
                    finally
                    {
                        await Navigation.PopPopupAsync(true);
                    }
                }
            }
            // Reached when the app is purchased, when the count is under the limit, or after a
            // purchase attempt that did not return false.
            await _firebaseService.PostSavedStrainAsync(savedStrain);

            return;

        }

    }
}
