// Stand-in of Sign in with Apple: asks for the Apple ID, keeps its user id and credential state with the accounts in the app-data folder.
using System.Threading.Tasks;
using elvotor.Model;
using elvotor.Services;
using Xamarin.Forms;

namespace elvotor.Linux
{
    public class AppleSignInService : IAppleSignInService
    {
        public bool IsAvailable => true;

        public Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId)
        {
            var account = Accounts.Load().List.Find(a => a.AppleUserId == userId);
            if (account == null)
            {
                return Task.FromResult(AppleSignInCredentialState.NotFound);
            }
            return Task.FromResult(account.AppleRevoked ? AppleSignInCredentialState.Revoked : AppleSignInCredentialState.Authorized);
        }

        // null when the user cancels.
        public async Task<AppleAccount> SignInAsync()
        {
            var email = await Application.Current.MainPage.DisplayPromptAsync("Sign in with Apple", "Apple ID", "Continue", "Cancel", "email", keyboard: Keyboard.Email);
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }
            email = email.Trim().ToLower();
            var accounts = Accounts.Load();
            var known = accounts.List.Find(a => a.AppleUserId != null && a.Email == email);
            return new AppleAccount
            {
                Email = email,
                UserId = known?.AppleUserId ?? Accounts.NewId(),
                Token = Accounts.NewId()
            };
        }

        // What the user does in the Apple ID settings: stop using the app with this Apple ID.
        public static void Revoke(string userId)
        {
            var accounts = Accounts.Load();
            var account = accounts.List.Find(a => a.AppleUserId == userId);
            if (account != null)
            {
                account.AppleRevoked = true;
                accounts.Save();
            }
        }
    }
}
