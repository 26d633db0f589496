// Stand-in of Xamarin.Auth's Account: the properties of the token response.
using System.Collections.Generic;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(IDictionary<string, string> properties)
        {
            Properties = new Dictionary<string, string>(properties);
        }

        public Dictionary<string, string> Properties { get; }
    }
}
