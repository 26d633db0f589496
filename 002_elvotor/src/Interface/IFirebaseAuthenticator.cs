/*
 * Declares account operations: email and password login and sign-up, Google and Apple sign-in,
 * sign-out, password reset, and lookups of the current user id, email, token and FCM token.
 */
using System.Threading.Tasks;
using elvotor.Model;

namespace elvotor.Interface
{
    public interface IFirebaseAuthenticator
    {
        Task<string> LoginWithEmailAndPassword(string email, string password);
        bool SignOut();
        bool Logout();
        bool IsSignIn();
        Task<string> SignUp(string email, string password);
        Task<string> SignUpWithGoogle(string accessToken, string idToken);
        Task<bool> SignInWithApple(AppleAccount account);
        string GetUID();
        string GetEmail();
        Task<string> GetToken();
        Task<string> GetFCMToken();
        Task<bool> ResetPassword(string email);
    }
}
