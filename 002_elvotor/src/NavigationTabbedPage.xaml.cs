/*
 * Keeps the user's saved strains, notes and ratings in step between local databases and a remote
 * service whenever this tabbed page appears. OnAppearing calls UpdateFirebaseDatabasesAsync, which
 * reinitializes the shared service client and then picks a path from the sign-in and connectivity
 * state. When signed in and online, three similar helpers each post only the local items missing
 * remotely. When not signed in, all local data is copied to a local cache instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using elvotor.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace elvotor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationTabbedPage : Xamarin.Forms.TabbedPage
    {
        /// <summary>
        /// Resolved once when the page is built and shared by every method here, so all sync calls
        /// go through the same service instance.
        /// </summary>
        private readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();

        public NavigationTabbedPage()
        {
            InitializeComponent();
            // These settings apply on Android only: tabs change only by tapping, up to five
            // off-screen pages stay loaded, and the tab bar sits at the bottom.
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetIsSwipePagingEnabled(false);
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetOffscreenPageLimit(5);
            On<Xamarin.Forms.PlatformConfiguration.Android>().SetToolbarPlacement(Xamarin.Forms.PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom);

            if (Device.RuntimePlatform == "iOS")
            {
                // On iOS the home tab shows an image instead of a text title in its navigation
                // bar.
                NavigationPage.SetTitleIconImageSource(homePage, "elvotortexticon.png");
            }
        }

        public async Task UpdateFirebaseDatabasesAsync()
        {
            bool isSignedIn = DependencyService.Get<Interface.IFirebaseAuthenticator>().IsSignIn();
            // The client is reinitialized on every update, before any of the get or post calls
            // below.
            _firebaseService.ReInitializeClient();

            // The first-run sign-up flag is removed only once the user is signed in; otherwise it
            // stays in place.
            if (isSignedIn && Xamarin.Forms.Application.Current.Properties.ContainsKey(Constants.AppSingUpFirstRun))
            {
                Xamarin.Forms.Application.Current.Properties.Remove(Constants.AppSingUpFirstRun);
            }

            // The three merges run one after another, and each catches its own errors and returns
            // false, so a failure in one does not stop the next. When signed in but offline,
            // neither branch runs and nothing is synced.
            if (isSignedIn && Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                await InitializeStrainsFirebaseDatabaseAsync();
                await InitializeStrainNotesFirebaseDatabaseAsync();
                await InitializeStrainRatingsFirebaseDatabaseAsync();
            }
            else if (!isSignedIn)// User isn't signed in, go ahead and create a local cache of their data
            {
                // Inside this single try, an exception from an earlier post skips the posts after
                // it.
                try
                {
                    await _firebaseService.PostSavedStrainsToLocalCache(await App.Database.GetItemsAsync());
                    await _firebaseService.PostStrainNotesToLocalCache(await App.NotesDB.GetItemsAsync());
                    await _firebaseService.PostStrainRatingsToLocalCache(await App.StrainRateDB.GetRatingsAsync());
                }
                catch(Exception)
                {
                    //Ignore
                }
            }
        }

        /// <summary>
        /// Returns false when the local list is null or empty, or when any call throws; otherwise
        /// it returns the result of the post.
        /// </summary>
        private async Task<bool> InitializeStrainNotesFirebaseDatabaseAsync()
        {
            try
            {
                List<StrainsModel> savedStrains = await _firebaseService.GetStrainNotesAsync();
                List<StrainsModel> localStrainData = await App.NotesDB.GetItemsAsync();

                if (localStrainData?.Count >= 1)
                {
                    // Notes are matched on Shortname. For example, with local {A, B, C} and remote
                    // {B}, only A and C are posted.
                    List<StrainsModel> newItems = localStrainData.Where(s => !savedStrains.Any(ss => ss.Shortname == s.Shortname)).ToList();
                    return await _firebaseService.PostStrainNotesAsync(newItems);
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as the notes merge, but compares saved strains on name2.
        /// </summary>
        private async Task<bool> InitializeStrainsFirebaseDatabaseAsync()
        {
            try
            {
                List<StrainsModel> savedStrains = await _firebaseService.GetSavedStrainsAsync();
                List<StrainsModel> localStrainData = await App.Database.GetItemsAsync();

                // A null or empty local table returns false without calling the post method.
                if (localStrainData != null && localStrainData.Count() >= 1)
                {
                    List<StrainsModel> newItems = localStrainData.Where(s => !savedStrains.Any(ss => ss.name2 == s.name2)).ToList();
                    return await _firebaseService.PostSavedStrainsAsync(newItems);
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Ratings are merged the same way, keyed on name2.
        /// </summary>
        private async Task<bool> InitializeStrainRatingsFirebaseDatabaseAsync()
        {
            try
            {
                List<StrainsModel> savedStrains = await _firebaseService.GetStrainRatingsAsync();
                List<StrainsModel> localStrainData = await App.StrainRateDB.GetRatingsAsync();

                if (localStrainData != null && localStrainData.Count() >= 1)
                {
                    List<StrainsModel> newItems = localStrainData.Where(s => !savedStrains.Any(ss => ss.name2 == s.name2)).ToList();
                    return await _firebaseService.PostStrainRatingsAsync(newItems);
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs on every appearance, so switching back to this page syncs again; base.OnAppearing
        /// runs before the sync starts.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await UpdateFirebaseDatabasesAsync();
        }
    }
}
