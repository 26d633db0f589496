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
        readonly elvotor.Interfaces.IFirebaseService _firebaseService = DependencyService.Get<elvotor.Interfaces.IFirebaseService>();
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
            popuplayout.WidthRequest = (Application.Current.MainPage.Width) * 0.8;
            popuplayout.HeightRequest = (Application.Current.MainPage.Height) * 0.45;
            popuplayout.VerticalOptions = LayoutOptions.CenterAndExpand;
            popuplayout.HorizontalOptions = LayoutOptions.Center;

            starrate.Children.Add(popuplayout);

            this.Content = starrate;
        }
        private async void BtnCloseOnClicked(object sender, EventArgs eventArgs)
        {
            //save rating and close... 
            strainisrated = false;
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
            StrainsModel strainmodel = (StrainsModel)BindingContext;
            StrainsModel stringconvert = new StrainsModel();
            stringconvert.Shortname = strainmodel.Shortname;
            stringconvert.image = strainmodel.image;
            stringconvert.name2 = strainmodel.name2;
            stringconvert.straininfo = strainmodel.straininfo;
            stringconvert.generalInfo = strainmodel.generalInfo;
            stringconvert.descriptionsource = strainmodel.descriptionsource;
            stringconvert.seedinfo = strainmodel.seedinfo;
            stringconvert.description1 = strainmodel.description1;
            stringconvert.description2 = strainmodel.description2;
            stringconvert.description3 = strainmodel.description3;
            stringconvert.description4 = strainmodel.description4;
            stringconvert.description5 = strainmodel.description5;
            stringconvert.description6 = strainmodel.description6;
            stringconvert.description7 = strainmodel.description7;
            stringconvert.description8 = strainmodel.description8;
            stringconvert.description9 = strainmodel.description9;
            stringconvert.conditions = strainmodel.conditions;
            stringconvert.symptoms = strainmodel.symptoms;
            stringconvert.effects = strainmodel.effects;
            stringconvert.flavors = strainmodel.flavors;
            stringconvert.conditionsisvisible = strainmodel.conditionsisvisible;
            stringconvert.symptomsisvisible = strainmodel.symptomsisvisible;
            stringconvert.effectsisvisible = strainmodel.effectsisvisible;
            stringconvert.flavorsisvisible = strainmodel.flavorsisvisible;
            stringconvert.version = strainmodel.version;
            stringconvert.Notes = strainmodel.Notes;
            stringconvert.Group = strainmodel.Group;
            stringconvert.ratingavailable = strainisrated;
            stringconvert.ratingscore = strainrate.Value;

            if (!Constants.InAppPurchased)
            {
                var strainscount = await _firebaseService.GetSavedStrainsAsync();
                int finalcount = strainscount.Count;
                if (finalcount >= Constants.FreeUsesLimit)
                {
                    bool answer = await DisplayAlert("Limit Reached", "If you’d like to save more Strains, please upgrade to save unlimited Strains and Notes.", "Upgrade", "Cancel");
                    if (answer == false) { return; }
                    //if true, show in app purchase.
                    try
                    {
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
            await _firebaseService.PostSavedStrainAsync(stringconvert);

            return;

        }

    }
}
