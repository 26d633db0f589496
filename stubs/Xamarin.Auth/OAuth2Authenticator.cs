// Stand-in of Xamarin.Auth's OAuth2Authenticator: takes the token response of the sign-in page and completes with an Account.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Auth
{
    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class OAuth2Authenticator : Authenticator
    {
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
            ClientId = clientId;
        }

        internal string ClientId { get; }

        internal void OnRetrievedAccountProperties(IDictionary<string, string> properties)
        {
            OnSucceeded(new Account(properties));
        }
    }
}
