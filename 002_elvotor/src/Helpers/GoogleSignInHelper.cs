/*
 * Signs in with Google: presents Google's OAuth2 login for this platform's client id and redirect
 * URL, and hands the tokens it returns to IFirebaseAuthenticator.SignUpWithGoogle. A successful
 * sign-in opens the flyout with the tabs.
 */
using System;
using Xamarin.Auth;
using Xamarin.Auth.Presenters;
using Xamarin.Forms;
using elvotor.Authentication;
using elvotor.Enum;
using elvotor.Interface;
using elvotor.Resources;
using elvotor.Views;

namespace elvotor.Helpers
{
    public class GoogleSignInHelper
    {
        /// <summary>
        /// The openid scope makes Google return an id_token along with the access token, and email
        /// and profile add the user's details.
        /// </summary>
        const string Scope = "openid email profile";
        const string AuthorizeUrl = "https://accounts.google.com/o/oauth2/v2/auth";
        const string AccessTokenUrl = "https://oauth2.googleapis.com/token";

        /// <summary>
        /// Returns as soon as the login is presented. The outcome arrives later through
        /// OnAuthCompleted or OnAuthError.
        /// </summary>
        public void AuthenticateAsync()
        {
            // The client id and redirect URL are chosen as a pair: iOS uses the iOS pair, and
            // every other platform uses the Android pair.
            string clientId = Device.RuntimePlatform == Device.iOS ? Constants.iOSClientID : Constants.AndroidClientID;
            string redirectUri = Device.RuntimePlatform == Device.iOS ? Constants.iOSRedirectURL : Constants.AndroidRedirectURL;

            // No client secret and no username lookup are passed. The final true asks Xamarin.Auth
            // for its native login UI.
            var authenticator = new OAuth2Authenticator(clientId, null, Scope, new Uri(AuthorizeUrl), new Uri(redirectUri, UriKind.RelativeOrAbsolute), new Uri(AccessTokenUrl), null, true);
            authenticator.Completed += OnAuthCompleted;
            authenticator.Error += OnAuthError;
            AuthenticationState.Authenticator = authenticator;

            new OAuthLoginPresenter().Login(authenticator);
        }

        async void OnAuthCompleted(object sender, AuthenticatorCompletedEventArgs e)
        {
            // Unsubscribing first means a repeated event from the same authenticator is not
            // handled a second time.
            Unsubscribe(sender as OAuth2Authenticator);
            // A cancelled login is not authenticated and ends here silently, with no alert.
            if (!e.IsAuthenticated)
            {
                return;
            }

            // TryGetValue leaves a token null when Google did not return it. Both tokens are
            // passed on as they are.
            e.Account.Properties.TryGetValue("access_token", out var accessToken);
            e.Account.Properties.TryGetValue("id_token", out var idToken);

            // The loading indicator covers only the Firebase call.
            await LoadingManager.IsLoading(true);
            var result = await DependencyService.Get<IFirebaseAuthenticator>().SignUpWithGoogle(accessToken, idToken);
            await LoadingManager.IsLoading(false);

            // Any result other than Success, such as Failed or an error message, shows the generic
            // authentication error, not that message.
            if (result == SignInResult.Success)
            {
                // Replaces the whole main page, so the login page is not left behind under the
                // tabs.
                Application.Current.MainPage = new Views.MasterDetailPage { Detail = new NavigationTabbedPage() };
            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.AuthenticationErrorText, AppResources.AuthenticationErrorMessageText, AppResources.OkText);
            }
        }

        async void OnAuthError(object sender, AuthenticatorErrorEventArgs e)
        {
            Unsubscribe(sender as OAuth2Authenticator);
            // Unlike a failed sign-up, this alert shows Xamarin.Auth's own error text.
            await Application.Current.MainPage.DisplayAlert(AppResources.AuthenticationErrorText, e.Message, AppResources.OkText);
        }

        void Unsubscribe(OAuth2Authenticator authenticator)
        {
            if (authenticator != null)
            {
                authenticator.Completed -= OnAuthCompleted;
                authenticator.Error -= OnAuthError;
            }
        }
    }
}
