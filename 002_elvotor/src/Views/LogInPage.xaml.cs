/*
 * Runs the login screen. Email login checks both fields and network access, then passes the
 * trimmed, lower-cased email and the password to the platform Firebase authenticator, resolved
 * through DependencyService. Apple sign-in first gets an account from a platform service and then
 * hands it to the same authenticator. Google sign-in checks the network and then hands off to a
 * helper. A loading indicator is shown only around the authentication calls, and each success
 * replaces the app's root page instead of pushing onto the stack.
 */
using System;
using elvotor.Controls;
using elvotor.Helpers;
using elvotor.Interface;
using elvotor.Model;
using elvotor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogInPage : ContentPage
    {
        private bool SignInChecked { get; set; } = false;

        public LogInPage()
        {
            InitializeComponent();
            // Hides the bar of the hosting navigation page, while the sign-up and forgot-password
            // pushes below still use its stack.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        private async void SignUp_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new SignUpPage());
        }
        private async void ForgotPassword_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new ForgotPasswordPage());
        }

        private async void Login_Clicked(object sender, EventArgs e)
        {
            // Field validation runs before the network check, so missing fields are reported even
            // when offline.
            if (string.IsNullOrEmpty(EmailEntry.Text) || string.IsNullOrEmpty(PasswordEntry.Text))
            {
                await DisplayAlert("Missing Fields", "The email or password field is missing. Please fill out all the fields to log in.", "Ok");
                return;
            }
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet Connection", "Please connect to the internet to sign in.", "Ok");
                return;
            }

            // The indicator turns on only after every early return has passed, so those returns
            // never leave it showing.
            await LoadingManager.IsLoading(true);

            string email = EmailEntry.Text.Trim().ToLower();
            var uid = await DependencyService.Get<IFirebaseAuthenticator>().LoginWithEmailAndPassword(email, PasswordEntry.Text);
            // A null or empty uid is treated as a failed login.
            if (!string.IsNullOrEmpty(uid))
            {
                // Replacing MainPage drops the login page's navigation stack, so the user cannot
                // go back to it.
                Application.Current.MainPage = new MasterDetailPage()
                {
                    Detail = new NavigationTabbedPage()
                };
            }
            else
            {
                await DisplayAlert("Authentication Failed", "The email or password is incorrect. Please try again.", "Ok");
            }
            // Runs after both the success and failure branches.
            await LoadingManager.IsLoading(false);
        }

        private async void GoogleSignIn_Tapped(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet Connection", "Please connect to the internet to sign in.", "Ok");
                return;
            }

            var authenticator = new GoogleSignInHelper();
            // The helper carries out the rest of the Google flow, and this handler does not wait
            // for its result.
            authenticator.AuthenticateAsync();
        }

        private async void AppleSignIn_Tapped(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet Connection", "Please connect to the internet to sign in.", "Ok");
                return;
            }

            var account = await DependencyService.Get<IAppleSignInService>().SignInAsync();
            // A null account skips the indicator and goes straight to the generic error alert.
            if (account != null)
            {
                await LoadingManager.IsLoading(true);
                if (await DependencyService.Get<IFirebaseAuthenticator>().SignInWithApple(account))
                {
                    // Apple success lands on a different root page than email login does.
                    Application.Current.MainPage = new NavigationPage(new ElvoTorAssistantPage());
                }
                else
                {
                    await DisplayAlert("Authentication Failed", "The email or password is incorrect. Please try again.", "Ok");
                }
                await LoadingManager.IsLoading(false);
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Could not sign in. Please try again.", "Ok");
            }
        }

    }
}
