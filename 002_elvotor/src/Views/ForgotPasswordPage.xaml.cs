/*
 * Sends a password-reset email: after checking internet access, it passes the trimmed entry text
 * to the IFirebaseAuthenticator resolved through DependencyService, alerts the user with the
 * result and, on success, pops back to the previous page.
 */
using System;
using elvotor.Interface;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        public ForgotPasswordPage()
        {
            InitializeComponent();
            
            // Hides the bar, including its back button.
            NavigationPage.SetHasNavigationBar(this, false);
        }


        #region MethodsAndFunctions
        private async void LogIn_Tapped(object sender, EventArgs e)
        {
            // Pushes a new login page rather than popping, so each tap adds another page to the
            // navigation stack.
            await this.Navigation.PushAsync(new LogInPage());
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            // Limited or local-only access also fails this check.
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet Connection", "Please connect to the internet to reset password.", "Ok");
                return;
            }
            bool isSuccessful = await DependencyService.Get<IFirebaseAuthenticator>().ResetPassword(TextEntry.Text.Trim());
            if (isSuccessful)
            {
                await DisplayAlert("Email has been sent!", "We’ve just sent you a confirmation code to your email. Please follow the instructions to reset your email and log in to the app with your new password.", "Ok");

                await this.Navigation.PopAsync();
            }
            else
            {
                // On failure the page stays open, so the user can correct the address and retry.
                await DisplayAlert("Email Link Not Sent", "There was an issue with sending a link to your email to reset your password. Please try again.", "Ok");
            }
        }
        #endregion
    }
}
