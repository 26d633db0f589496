// Stand-in of Plugin.GoogleClient: Google sign-in here goes through the Xamarin.Auth stand-in, which keeps no session.
namespace Plugin.GoogleClient
{
    public interface IGoogleClientManager
    {
        void Logout();
    }

    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();

        class GoogleClientManager : IGoogleClientManager
        {
            // No Google session is held on this machine, so signing out leaves nothing to end.
            public void Logout()
            {
            }
        }
    }
}
