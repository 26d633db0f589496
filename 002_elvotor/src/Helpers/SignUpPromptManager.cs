/*
 * Opens the terms of use and the privacy policy named in Constants.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace elvotor.Helpers
{
    public static class SignUpPromptManager
    {
        public static Task ShowTerms()
        {
            return Browser.OpenAsync(new System.Uri(Constants.TermsURL), BrowserLaunchMode.SystemPreferred);
        }

        public static Task ShowPrivacyPolicy()
        {
            return Browser.OpenAsync(new System.Uri(Constants.PrivacyPolicyURL), BrowserLaunchMode.SystemPreferred);
        }
    }
}
