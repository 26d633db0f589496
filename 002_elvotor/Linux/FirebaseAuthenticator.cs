// Stand-in of the platform's Firebase sign-in: email, Google and Apple accounts kept by Accounts in the app-data folder.
using System;
using System.Text.Json;
using System.Threading.Tasks;
using elvotor.Enum;
using elvotor.Interface;
using elvotor.Model;
using Xamarin.Essentials;

namespace elvotor.Linux
{
    /// <summary>
    /// Each method loads the accounts file anew, and any change to sign-in state is saved before
    /// the method returns. Results are returned as already-completed tasks.
    /// </summary>
    public class FirebaseAuthenticator : IFirebaseAuthenticator
    {
        /// <summary>
        /// SignUp returns this text instead of a result code when ByEmail already finds the email.
        /// </summary>
        public const string EmailInUse = "The email address is already in use by another account.";

        // The uid of the account, or empty for an unknown email or a wrong password.
        public Task<string> LoginWithEmailAndPassword(string email, string password)
        {
            var accounts = Accounts.Load();
            var account = accounts.ByEmail(email);
            // Accounts made by Google or Apple sign-in have a null password, so they can never log
            // in here. Passwords must match exactly.
            if (account == null || account.Password == null || account.Password != password)
            {
                return Task.FromResult(string.Empty);
            }
            accounts.SignedInUid = account.Uid;
            accounts.Save();
            return Task.FromResult(account.Uid);
        }

        public bool SignOut()
        {
            var accounts = Accounts.Load();
            // Only the signed-in uid is cleared; the account itself stays.
            accounts.SignedInUid = null;
            accounts.Save();
            return true;
        }

        public bool Logout()
        {
            return SignOut();
        }

        public bool IsSignIn()
        {
            // True only when the stored uid still matches an existing account.
            return Accounts.Load().SignedIn != null;
        }

        public Task<string> SignUp(string email, string password)
        {
            var accounts = Accounts.Load();
            // Any account with this email blocks sign-up, including one made by Google or Apple
            // sign-in.
            if (accounts.ByEmail(email) != null)
            {
                return Task.FromResult(EmailInUse);
            }
            var account = accounts.Add(email);
            account.Password = password;
            // The new account is signed in at once.
            accounts.SignedInUid = account.Uid;
            accounts.Save();
            return Task.FromResult(SignInResult.Success);
        }

        // Signs in the Google user that the id token (a JWT) names by its subject, making an account for it the first time.
        public Task<string> SignUpWithGoogle(string accessToken, string idToken)
        {
            // A JWT has dot-separated parts, and only the second part, the payload, is read.
            var parts = idToken?.Split('.');
            if (string.IsNullOrEmpty(accessToken) || parts == null || parts.Length < 2)
            {
                return Task.FromResult(SignInResult.Failed);
            }
            // This turns base64url back into base64: '-' and '_' are swapped back, and the text is
            // padded with '=' to a multiple of four. A 10-character payload gets (4 - 10 % 4) % 4
            // = 2 '=' characters; a 12-character one gets none.
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            // Bad base64 or bad JSON throws here rather than returning Failed.
            using var claims = JsonDocument.Parse(Convert.FromBase64String(payload));
            if (!claims.RootElement.TryGetProperty("sub", out var sub))
            {
                return Task.FromResult(SignInResult.Failed);
            }
            // The email claim is optional, so a new account may be added with a null email.
            var email = claims.RootElement.TryGetProperty("email", out var e) ? e.GetString() : null;

            var accounts = Accounts.Load();
            // Accounts are matched by Google subject, not by email. An email account with the same
            // address therefore gets a separate account.
            var account = accounts.List.Find(a => a.GoogleId == sub.GetString());
            if (account == null)
            {
                account = accounts.Add(email);
                account.GoogleId = sub.GetString();
            }
            accounts.SignedInUid = account.Uid;
            accounts.Save();
            return Task.FromResult(SignInResult.Success);
        }

        public async Task<bool> SignInWithApple(AppleAccount appleAccount)
        {
            if (string.IsNullOrEmpty(appleAccount?.UserId))
            {
                return false;
            }
            var accounts = Accounts.Load();
            // A returning Apple user is found by user id, and the email stored for it is not
            // updated.
            var account = accounts.List.Find(a => a.AppleUserId == appleAccount.UserId);
            if (account == null)
            {
                account = accounts.Add(appleAccount.Email);
                account.AppleUserId = appleAccount.UserId;
            }
            accounts.SignedInUid = account.Uid;
            accounts.Save();
            // The Apple user id is also kept in secure storage under App.AppleUserIdKey, after the
            // accounts file has been saved.
            await SecureStorage.SetAsync(App.AppleUserIdKey, appleAccount.UserId);
            return true;
        }

        public string GetUID()
        {
            return Accounts.Load().SignedIn?.Uid;
        }

        public string GetEmail()
        {
            return Accounts.Load().SignedIn?.Email;
        }

        public Task<string> GetToken()
        {
            return Task.FromResult(Accounts.Load().SignedIn?.Token);
        }

        // The messaging token of this installation, made the first time it is asked for.
        public Task<string> GetFCMToken()
        {
            var accounts = Accounts.Load();
            // The token belongs to the installation, not to an account. It is made once, saved,
            // and then reused.
            if (accounts.FcmToken == null)
            {
                accounts.FcmToken = Accounts.NewId();
                accounts.Save();
            }
            return Task.FromResult(accounts.FcmToken);
        }

        // A reset mail goes out for a known email only.
        public Task<bool> ResetPassword(string email)
        {
            var account = Accounts.Load().ByEmail(email);
            if (account == null)
            {
                return Task.FromResult(false);
            }
            // No mail is sent. A known email only gets a console line and a result of true.
            Console.Out.WriteLine("[mail] password reset link sent to " + account.Email);
            return Task.FromResult(true);
        }
    }
}
