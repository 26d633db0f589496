/*
 * Holds one shared OAuth2 authenticator in a static field, reachable app-wide.
 */
using Xamarin.Auth;

namespace elvotor.Authentication
{
    public class AuthenticationState
    {
        public static OAuth2Authenticator Authenticator;
    }
}
