/*
 * Tells the assistant chat who is signed in: the UID of the current user.
 */
using elvotor.Interface;
using Xamarin.Forms;

namespace elvotor.Helpers
{
    public class ElvoTorAssistantHelper
    {
        public string UID => DependencyService.Get<IFirebaseAuthenticator>().GetUID();
    }
}
