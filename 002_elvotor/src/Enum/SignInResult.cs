/*
 * The answers of IFirebaseAuthenticator.SignUp besides an error message to show.
 */
namespace elvotor.Enum
{
    public static class SignInResult
    {
        public const string Success = "Success";
        public const string Failed = "Failed";
    }
}
