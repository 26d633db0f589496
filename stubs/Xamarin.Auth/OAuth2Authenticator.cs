// Stand-in of Xamarin.Auth's OAuth2Authenticator: takes the token response of the sign-in page and completes with an Account.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class OAuth2Authenticator : Authenticator
    {
        readonly GetUsernameAsyncFunc getUsernameAsync;

        public OAuth2Authenticator(string clientId, string scope, Uri authorizeUrl, Uri redirectUrl,
            GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
            : this(clientId, null, scope, authorizeUrl, redirectUrl, null, getUsernameAsync, isUsingNativeUI)
        {
        }

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
            this.getUsernameAsync = getUsernameAsync;
        }

        public string ClientId { get; }

        public string Scope { get; }

        public Uri AuthorizeUrl { get; }

        public Uri RedirectUrl { get; }

        // An "error" in the response fails the sign-in; otherwise the account is named by getUsernameAsync, else by the signed-in user.
        internal async void OnRetrievedAccountProperties(IDictionary<string, string> properties, string signedInUser)
        {
            if (properties.TryGetValue("error", out var error))
            {
                OnError(error);
                return;
            }

            var username = getUsernameAsync != null ? await getUsernameAsync(properties) : signedInUser;
            OnSucceeded(new Account(username, properties));
        }
    }
}
