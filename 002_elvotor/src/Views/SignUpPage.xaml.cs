/*
 * Runs the sign-up screen, offering email and password, Google and Apple routes to a new account.
 * Each route first requires internet access and the age and terms confirmation from
 * AgeAndTermsValidation. The email route also checks its fields, then creates the account through
 * the IFirebaseAuthenticator resolved by DependencyService and passes the returned string to
 * HandleSignUpResult. A successful sign-up replaces Application.Current.MainPage, so the sign-up
 * page leaves the navigation stack.
 */
using System;
using System.Threading.Tasks;
using elvotor.Enum;
using elvotor.Services;
using elvotor.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using elvotor.Controls;
using elvotor.Helpers;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using elvotor.Model;
using Xamarin.Essentials;
using LoginPage = elvotor.Views.LogInPage;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage
    {
        OAuth2Authenticator authenticator;
        bool forms_implementation_renderers;
        public static bool navigation_push_modal;
        public SignUpPage()
        {
            InitializeComponent();
            
            // Hides the navigation bar on this page only.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void Terms_Tapped(object sender, EventArgs e)
        {
           await SignUpPromptManager.ShowTerms();
        }

        async void PrivacyPolicy_Tapped(object sender, EventArgs e)
        {
            await SignUpPromptManager.ShowPrivacyPolicy();
        }

        async void LogIn_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LoginPage());
        }

       
        /// <summary>
        /// Steps run in order: network check, validation, loading indicator on, account creation,
        /// result handling, then the indicator goes off again.
        /// </summary>
        async void SignUp_Clicked(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet Connection", "Please connect to the internet to sign up.", "Ok");
                return;
            }

            if (await SignUpValidation() == false) return;

            await LoadingManager.IsLoading(true);
            var email = Email.Text.Trim().ToLower();

            string signupresult = await DependencyService.Get<IFirebaseAuthenticator>().SignUp(email, Password.Text);
            await HandleSignUpResult(signupresult, email);
            await LoadingManager.IsLoading(false);

        }

        /// <summary>
        /// The match test runs before the empty test, so two empty password boxes pass the first
        /// check and are then caught as missing fields. The age prompt is only reached once both
        /// tests pass.
        /// </summary>
        private async Task<bool> SignUpValidation()
        {
            if (Password.Text != ReenterPassword.Text)
            {
                await DisplayAlert("Passwords do not match", "Please make sure the password matches on both fields.", "Ok");
                return false;
            }

            if (String.IsNullOrEmpty(Password.Text) ||
                String.IsNullOrEmpty(ReenterPassword.Text) ||
                String.IsNullOrEmpty(Email.Text))
            {
                await DisplayAlert("Missing Fields", "Please fill out all the fields.", "Ok");
                return false;
            }

            if (await AgeAndTermsValidation() == false) return false;
            
            return true;
        }

        async Task<bool> AgeAndTermsValidation()
        {
            // The second DisplayAlert argument pair gives a Yes/No dialog whose result is true
            // only for Yes.
            bool answer = await DisplayAlert("Are you 21 or older?", "By using this app you are confirming that you are at least 21 years of age or older.", "Yes","No");
            // Answering No returns false with no further message.
            if (!answer)
                return false;

            if (TermsCheckbox.IsChecked == false)
            {
                await DisplayAlert("Missing Field", "You must agree to the Terms of Use before continuing.", "Ok");
                return false;
            }

            return true;
        }
        
       /// <summary>
       /// Skips the field checks of the email route, since no email or password is entered here.
       /// </summary>
       async void SignUpGoogle_Tapped(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet Connection", "Please connect to the internet to sign up.", "Ok");
                return;
            }

            if (await AgeAndTermsValidation() == false) return;
            
            var googleSignInHelper = new GoogleSignInHelper();
            // The helper runs its own sign-in flow from here, and this handler does not handle its
            // result.
            googleSignInHelper.AuthenticateAsync();
        }

        async void AppleSignUp_Tapped(object sender, EventArgs e)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                await DisplayAlert("No Internet Connection", "Please connect to the internet to sign up.", "Ok");
                return;
            }

            if (await AgeAndTermsValidation() == false) return;
            
                var account = await DependencyService.Get<IAppleSignInService>().SignInAsync();
             // A null account shows a generic error, and Firebase is not called.
             if (account != null)
             {
                // The loading indicator covers only the Firebase step, not the Apple prompt before
                // it.
                await LoadingManager.IsLoading(true);
                bool isSignedIn = await DependencyService.Get<IFirebaseAuthenticator>().SignInWithApple(account);
                // On success the app opens on ElvoTorAssistantPage inside a new NavigationPage.
                if (isSignedIn)
                    Application.Current.MainPage = new NavigationPage(new ElvoTorAssistantPage());
                else
                    await DisplayAlert("Authentication Failed", "The email or password is incorrect. Please try again.", "Ok");
                await LoadingManager.IsLoading(false);

             }
             else
             {
                 await App.Current.MainPage.DisplayAlert("Error", "Could not sign in. Please try again.", "Ok");
             }
    
        }

        void PresentUILoginScreen(OAuth2Authenticator authenticator)
        {
            #pragma warning disable 612,618
            if (navigation_push_modal)
            {
                new OAuthLoginPresenter().Login(authenticator);
            }
            else
            {
                new OAuthLoginPresenter().Login(authenticator);
            }
            #pragma warning restore 612,618
        }

        /// <summary>
        /// The result string picks one of three outcomes. SignInResult.Success opens the main app.
        /// Any other non-empty value except SignInResult.Failed is shown to the user as the error
        /// text. Failed, null or empty shows the generic message.
        /// </summary>
        async Task<bool> HandleSignUpResult(string signupresult, string email)
        {
            if (signupresult == SignInResult.Success)
            {
                Application.Current.MainPage = new MasterDetailPage { Detail = new NavigationTabbedPage() };

            }

            else if ((signupresult != SignInResult.Success && signupresult != SignInResult.Failed) && !String.IsNullOrEmpty(signupresult))
            {
                await DisplayAlert("Error", signupresult, "Ok");
            }

            else
            {
                await DisplayAlert("Error", "Could not create the account. Please try again.", "Ok");
            }

            // Returns true in every case, and SignUp_Clicked ignores the value.
            return true;
        }


    }
}
