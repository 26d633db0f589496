/*
 * Shows a popup page with two buttons, both closing it via the shared popup navigation stack.
 * Download first opens the app store listing that matches the running platform.
 */
using System;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewFeaturePage : PopupPage
    {
        public NewFeaturePage()
        {
            InitializeComponent();
        }

        async void Ok_Clicked(System.Object sender, System.EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        async void Download_Clicked(System.Object sender, System.EventArgs e)
        {
            // Only iOS and Android get a link; on any other platform nothing opens, but the popup
            // still closes below.
            if (Device.RuntimePlatform == "iOS")
            {
                Device.OpenUri(new Uri("https://itunes.apple.com/us/app/cannabis-strain-guide/id1353505832?mt=8"));
            }
            else if (Device.RuntimePlatform == "Android")
            {
                Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.strainreference"));
            }

            // Runs after OpenUri, so the popup closes once the store link is launched.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
