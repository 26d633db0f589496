/*
 * A popup with a running activity indicator, shown while the app waits for data.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace elvotor.Views
{
    public class LoadingPage : PopupPage
    {
        public LoadingPage()
        {
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Children =
                {
                    new ActivityIndicator { IsRunning = true, Color = Color.FromHex(Constants.ColorAccent) },
                    new Label { Text = "Loading...", TextColor = Color.White }
                }
            };
        }

        /// <summary>
        /// Returning true swallows the hardware back button, so the popup stays until code pops it,
        /// as LoadingManager.IsLoading(false) does.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
