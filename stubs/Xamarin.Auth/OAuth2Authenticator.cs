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

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
            this.getUsernameAsync = getUsernameAsync;
        }

        internal string ClientId { get; }

        // The account is named by getUsernameAsync, else by the signed-in user.
        internal async void OnRetrievedAccountProperties(IDictionary<string, string> properties, string signedInUser)
        {
            var username = getUsernameAsync != null ? await getUsernameAsync(properties) : signedInUser;
            OnSucceeded(new Account(username, properties));
        }
    }
}
