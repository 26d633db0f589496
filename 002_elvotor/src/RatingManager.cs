/*
 * Decides when to ask the user for an app review and maps star ratings to images. ShowRatingCheck
 * counts each call in preferences. It prompts only after the app has been opened at least twice.
 * It stops for good once the preference flag is stored, or for the rest of the process once a
 * prompt has been shown. StarPicker is a one-way binding converter from a half-step rating value
 * to a star image file name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using Syncfusion.SfRating.XForms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace elvotor
{
    public static class RatingManager
    {

        /// <summary>
        /// Static and not persisted, so it resets each time the process starts.
        /// </summary>
        private static bool ShowedPrompt;
        public async static void ShowRatingCheck()
        {
            int strainSaves;
            // The first call stores 1; later calls read the count, add one and store it, so a
            // stored 3 becomes 4.
            if (!Preferences.ContainsKey(Constants.CurrentVersionStrainSaves))
            {
                strainSaves = 1;
                Preferences.Set(Constants.CurrentVersionStrainSaves, 1);
            }
            else
            {
                strainSaves = Convert.ToInt32(Preferences.Get(Constants.CurrentVersionStrainSaves, 1));
                strainSaves = strainSaves + 1;
                Preferences.Set(Constants.CurrentVersionStrainSaves, strainSaves);
            }
            // Expects the open-count key to exist in application properties, because the
            // dictionary indexer throws for a missing key.
            var openappcount = Convert.ToInt32(Application.Current.Properties[Constants.AppOpenedCount]);
            // Skips prompting when the persistent flag exists or a prompt was already shown in
            // this run.
            if (Preferences.ContainsKey(Constants.popupversion) || ShowedPrompt == true)
            { }
            else if (openappcount >= 2)
            {
                //normal
                try
                {
                    // On iOS the platform rating service prompts and the flag is stored at once.
                    // On other platforms the flag is stored only if the user accepts the alert and
                    // the store link opens.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        DependencyService.Get<IAppRating>().PromptRating();
                        Preferences.Set(Constants.popupversion, true);
                    }
                    else
                    {
                        var result = await Application.Current.MainPage.DisplayAlert("Loving ElvoTor?", "Please consider leaving us a positive review about your experience using our app!", "Ok", "Maybe Later");
                        if (result == true)
                        {
                            await Launcher.OpenAsync(new Uri(Constants.AppStoreLink));
                            Preferences.Set(Constants.popupversion, true);
                        }
                    }
                    // Set after any prompt that was shown, so a declined alert is not repeated
                    // until restart; a thrown error skips this line, which leaves a later call
                    // free to try again.
                    ShowedPrompt = true;
                }
                catch (Exception dialougeex)
                {
                    //Could not display popup. will show next time.

                }
            }
        }
    }

    public class StarPicker : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ImageSource source;
            // The value must be a boxed double, and matching is exact, so 3.5 gives star35.png
            // while 0, 5.0 or 3.7 all fall through to star50.png.
            if ((double)value == 0.5)
            {
                source = "star05.png";
            }
            else if ((double)value == 1.0)
            {
                source = "star10.png";
            }
            else if ((double)value == 1.5)
            {
                source = "star15.png";
            }
            else if ((double)value == 2.0)
            {
                source = "star20.png";
            }
            else if ((double)value == 2.5)
            {
                source = "star25.png";
            }
            else if ((double)value == 3.0)
            {
                source = "star30.png";
            }
            else if ((double)value == 3.5)
            {
                source = "star35.png";
            }
            else if ((double)value == 4.0)
            {
                source = "star40.png";
            }
            else if ((double)value == 4.5)
            {
                source = "star45.png";
            }
            else
            {
                source = "star50.png";
            }
            return source;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }

    }
}
