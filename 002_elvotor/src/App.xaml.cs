/*
 * Holds app-wide settings, the Xamarin.Forms startup logic, a pass-through to remote Parse queries
 * and three local SQLite stores. Constants supplies platform-chosen ad unit IDs and store links,
 * key names and shared static state, and a purchase record in Preferences turns ads off. The App
 * constructor adds the app version to some key names, initializes Parse and registers services,
 * counts launches in Application.Current.Properties, and picks the first page from first-launch,
 * sign-in and onboarding state. Each database property opens its SQLite file on first use, and
 * each store constructor creates the StrainsModel table and migrates old rows through
 * DatabaseManagement before returning. OnStart can later replace the page with login when a stored
 * Apple credential is no longer valid.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using elvotor.Data;
using elvotor.Interface;
using elvotor.Interfaces;
using elvotor.Services;
using elvotor.Views;
using Xamarin.Auth;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor
{
    /// <summary>
    /// App-wide settings held as static members; every platform-dependent getter compares
    /// Device.RuntimePlatform with "Android" and returns the iOS value on any other platform.
    /// </summary>
    public static class Constants
    {
        // iOS Client ID Base
        public const string ClientIDiOSBase = "YOUR_IOS_CLIENT_ID_BASE";
        // Android Client ID base
        public const string ClientIDAndroidBase = "YOUR_ANDROID_CLIENT_ID_BASE";
        // Android Client ID
        public const string AndroidClientID = "YOUR_ANDROID_CLIENT_ID_BASE.apps.googleusercontent.com";
        // iOS Client ID
        public const string iOSClientID = "YOUR_IOS_CLIENT_ID_BASE.apps.googleusercontent.com";
        // Android Redirect URL
        public const string AndroidRedirectURL = "com.googleusercontent.apps.YOUR_ANDROID_CLIENT_ID_BASE:/oauth2redirect";
        // iOS Redirect URL
        public const string iOSRedirectURL = "com.googleusercontent.apps.YOUR_IOS_CLIENT_ID_BASE:/oauth2redirect";

        public static double ScreenWidth { get; set; }
        public static bool Rewarded { get; set; }
        public static bool StrainPrompted { get; set; }

        public static string ApplicationId = "YOUR_PARSE_APPLICATION_ID";
        public static string Key = "YOUR_PARSE_CLIENT_KEY";
        public static string ColorConst = "#000000";
        public static string ToolbarOffWhite = "#FAFAFA";
        public static string ColorAccent = "#00A651";

        public static string AppStoreLink
        {
            get
            {
                if (Device.RuntimePlatform == "Android")
                {
                    return GoogleStoreLink;
                }
                else
                {
                    return AppleStoreLink;
                }
            }
        }

        /// <summary>
        /// Unlike AppStoreLink, the non-Android value uses the itms-apps scheme with a write-review
        /// action, so it targets the review screen of the store app.
        /// </summary>
        public static string StoreRateLink
        {
            get
            {
                if (Device.RuntimePlatform == "Android")
                {
                    return "https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID";
                }
                else
                {
                    return "itms-apps://itunes.apple.com/app/idYOUR_APPLE_APP_ID?action=write-review";
                }
            }
        }

        static string GoogleStoreLink = "https://play.google.com/store/apps/details?id=YOUR_ANDROID_APP_ID";
        static string AppleStoreLink = "https://itunes.apple.com/app/idYOUR_APPLE_APP_ID";

        /// <summary>
        /// Names of keys in Application.Current.Properties; AppOpenedCount, popupversion and
        /// CurrentVersionStrainSaves are not fixed, because the App constructor appends the app
        /// version to them.
        /// </summary>
        public static string AppOpenedCount = "AppOpenedCount";
        public static string AppSingUpFirstRun = "AppSingUpFirstRun";
        public static string AppOnBoardingScreenSeen = "AppOnBoardingScreenSeen";
        public static string AppOnBoardingChatSeen = "AppOnBoardingChatSeen";
        public static string AppChatbotSeen = "AppChatbotSeen";
        public static string popupversion = "Popup";
        public static string CurrentVersionStrainSaves = "Saves";
        public static string TermsURL = "https://app-backend.example/terms.html";
        public static string PrivacyPolicyURL = "https://app-backend.example/privacypolicy.html";

        /// <summary>
        /// Process-wide map from a string key to a list of strains, shared by every reader and
        /// starting empty.
        /// </summary>
        public static Dictionary<string, List<StrainsModel>> CurrentRecommendedStrains { get; set; } = new Dictionary<string, List<StrainsModel>>();
        public static int FreeUsesLimit = 5;

        public static string InterstitialAdKey()
        {
            if (Device.RuntimePlatform == "Android")
            {
                return Interstitialandroid;
            }
            else
            {
                return Interstitialios;
            }
        }

        /// <summary>
        /// Ad unit IDs, reachable from outside only through the platform-choosing getters below.
        /// </summary>
        static readonly string RewardAdios = "YOUR_IOS_REWARDED_AD_UNIT_ID";
        static readonly string RewardAdandroid = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";

        static readonly string Interstitialios = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";
        static readonly string Interstitialandroid = "YOUR_ANDROID_INTERSTITIAL_AD_UNIT_ID";

        static readonly string Bannerios = "YOUR_IOS_BANNER_AD_UNIT_ID";
        static readonly string Bannerandroid = "YOUR_ANDROID_BANNER_AD_UNIT_ID";

        public static string InAppProductId = "com.cannabisstrainguide.allaccess";

        public static string BannerAdKey
        {
            get
            {
                if (Device.RuntimePlatform == "Android")
                {
                    return Bannerandroid;
                }
                else
                {
                    return Bannerios;
                }
            }
        }

        /// <summary>
        /// Recomputed on every read from InAppPurchased, so ads stop as soon as a purchase is
        /// recorded, without a restart.
        /// </summary>
        public static bool ShowAd
        {
            get
            {
                if (InAppPurchased)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Purchase state is only the presence of a Preferences entry keyed by InAppProductId; the
        /// stored value is never read, so removing the key turns ads back on.
        /// </summary>
        public static bool InAppPurchased
        {
            get
            {
                if (Xamarin.Essentials.Preferences.ContainsKey(InAppProductId))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static string RewardAdKey
        {
            get
            {
                if (Device.RuntimePlatform == "Android")
                {
                    return RewardAdandroid;
                }
                else
                {
                    return RewardAdios;
                }
            }
        }

        public static string DashboardBackgroundColor = "#141414";
        public static string DashboardItemBackgroundColor = "#333333";

        public static string ElvoTorAssistantRequestURL = "https://app-backend.example/StrainRecommendationQuery";
        public static string AssistantUID = "8a2b2316-2bec-4f53-836d-4d9da45884bb";
        public static string FirebaseURL = "https://app-backend.example";


    }

    public partial class App : Application
    {
        /// <summary>
        /// Apple user ID read from SecureStorage in OnStart and used there only to query its
        /// credential state.
        /// </summary>
        string userId;
        public const string LoggedInKey = "LoggedIn";
        public const string AppleUserIdKey = "AppleUserIdKey";

        /// <summary>
        /// Created once in the constructor; static, so pages reach the remote queries through
        /// App.parseManager.
        /// </summary>
        public static ParseManager parseManager { get; set; }
        /// <summary>
        /// Backing fields for the Database, NotesDB and StrainRateDB properties; each stays null
        /// until its property is first read.
        /// </summary>
        static EssentialOilsDatabase database;
        static NotesDatabase notesdatabase;
        static StrainRatingDatabase strainratingdatabase;
        /// <summary>
        /// Created by a static field initializer, so it exists before the App constructor runs.
        /// </summary>
        public static Helpers.FirebaseHelper firebaseHelper = new Helpers.FirebaseHelper();

        public App()
        {
            InitializeComponent();
            // Registers the Syncfusion licence before any page that may hold its controls is
            // constructed.
            Syncfusion.Licensing.SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            // The keys take the version once, however often the app is created in the process.
            var version = DependencyService.Get<IAppVersionAndBuild>().GetVersionNumber();
            // Worked example: with version "2.0", popupversion becomes "Popup2.0" and
            // AppOpenedCount becomes "AppOpenedCount2.0"; a later launch of a new version uses
            // fresh keys, so per-version counts restart. Only popupversion is checked, because all
            // three suffixes are added together.
            if (!Constants.popupversion.EndsWith(version))
            {
                Constants.popupversion += version;
                Constants.AppOpenedCount += version;
                Constants.CurrentVersionStrainSaves += version;
            }

            // Turns on the experimental RadioButton control for the pages built after this call.
            Device.SetFlags(new List<string> { "RadioButton_Experimental" });

            // Configures the Parse client with the application ID and key from Constants and a
            // fixed server URI, before ParseManager is created and before any page that queries
            // through it is shown.
            Parse.ParseClient.Initialize(new Parse.ParseClient.Configuration
            {
                ApplicationID = Constants.ApplicationId,
                Key = Constants.Key,
                ServerURI = "https://parseapi.back4app.com/",
                VersionInfo = Parse.ParseClient.Configuration.VersionInformation.Inferred
            });

            parseManager = new ParseManager();

            // Registered before any page is created, so DependencyService.Get calls made while
            // those pages load resolve to these implementations.
            DependencyService.Register<ICacheService, CacheService>();
            DependencyService.Register<IFirebaseService, FirebaseService>();
            DependencyService.Register<IChatService, ChatService>();
            DependencyService.Register<ICacheRepository, Repositories.CacheRepository>();

            // Seeds the launch counter at 1 under the version-suffixed key, so each version counts
            // from 1.
            if (!Application.Current.Properties.ContainsKey(Constants.AppOpenedCount))
            {
                Application.Current.Properties[Constants.AppOpenedCount] = 1;
            }

            // The first launch of this version always shows onboarding and flags the sign-up first
            // run, and it does not increment the counter, so across launches the stored count
            // reads 1, 2, 3 and so on.
            if (VersionTracking.IsFirstLaunchForCurrentVersion == true)
            {
                Application.Current.Properties[Constants.AppSingUpFirstRun] = true;
                MainPage = new NavigationPage(new OnboardingPage());
            }
            else
            {
                // Reads the stored counter, adds one and writes it back; for example, a stored 3
                // becomes 4.
                int appopenedcount = Convert.ToInt32(Application.Current.Properties[Constants.AppOpenedCount]);
                appopenedcount++;
                Application.Current.Properties[Constants.AppOpenedCount] = appopenedcount;

                // Only a signed-in user reaches onboarding or the dashboard here; anyone else gets
                // the sign-in page, whatever flags are stored.
                if (DependencyService.Get<IFirebaseAuthenticator>().IsSignIn())
                {
                    // The check reads only AppOnBoardingChatSeen, while this branch records
                    // AppOnBoardingScreenSeen, so a signed-in user who lacks the chat key sees
                    // onboarding on every such launch.
                    if (!Application.Current.Properties.ContainsKey(Constants.AppOnBoardingChatSeen))
                    {
                        Application.Current.Properties[Constants.AppOnBoardingScreenSeen] = true;
                        MainPage = new NavigationPage(new OnboardingPage());
                    }
                    else
                    {
                        // The assignment goes through MainThread.BeginInvokeOnMainThread so it
                        // runs on the UI thread; the dashboard is a master-detail page whose
                        // detail is the tabbed navigation page.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            MainPage = new Views.MasterDetailPage()
                            {
                                Detail = new NavigationTabbedPage()
                            };
                        });
                    }
                }
                else
                {
                    MainPage = new NavigationPage(new SignInPage());
                }
            }
        }

        /// <summary>
        /// Opens savedstrainDB.db3 on first access and reuses that instance afterwards; the first
        /// access blocks while the table is created and any old rows are migrated.
        /// </summary>
        public static EssentialOilsDatabase Database
        {
            get
            {
                if (database == null)
                {
                    database = new EssentialOilsDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("savedstrainDB.db3"));
                }
                return database;
            }
        }

        /// <summary>
        /// Same lazy pattern as Database, over a separate savednotesDB.db3 file that holds its own
        /// StrainsModel table.
        /// </summary>
        public static NotesDatabase NotesDB
        {
            get
            {
                if (notesdatabase == null)
                {
                    notesdatabase = new NotesDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("savednotesDB.db3"));
                }
                return notesdatabase;
            }
        }

        /// <summary>
        /// Same lazy pattern again, over savedratingsDB.db3 for per-strain ratings.
        /// </summary>
        public static StrainRatingDatabase StrainRateDB
        {
            get
            {
                if (strainratingdatabase == null)
                {
                    strainratingdatabase = new StrainRatingDatabase(DependencyService.Get<IFileHelper>().GetLocalFilePath("savedratingsDB.db3"));
                }
                return strainratingdatabase;
            }
        }

        /// <summary>
        /// Runs after the constructor has already chosen a page; a stored Apple ID whose credential
        /// is now revoked or unknown undoes the login and swaps the page.
        /// </summary>
        protected override async void OnStart()
        {
            // Handle when your app starts

            var appleSignInService = DependencyService.Get<Services.IAppleSignInService>();

            // DependencyService.Get returns null when no platform implementation is registered,
            // and that skips the whole check.
            if (appleSignInService != null)
            {
                userId = await SecureStorage.GetAsync(AppleUserIdKey);
                // Without sign-in availability or a stored ID there is nothing to verify, so the
                // current page stays.
                if (appleSignInService.IsAvailable && !string.IsNullOrEmpty(userId))
                {
                    var credentialState = await appleSignInService.GetCredentialStateAsync(userId);

                    // Authorized leaves everything as it is, and so does any state the switch does
                    // not list.
                    switch (credentialState)
                    {
                        case Model.AppleSignInCredentialState.Authorized:
                            break;
                        case Model.AppleSignInCredentialState.Revoked:
                        case Model.AppleSignInCredentialState.NotFound:
                            // Clears the stored ID and the logged-in flag before showing login, so
                            // the next start does not check the same ID again.
                            SecureStorage.Remove(AppleUserIdKey);
                            Preferences.Set(LoggedInKey, false);
                            MainPage = new NavigationPage(new LogInPage());
                            break;
                    }
                }
            }
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }

    /// <summary>
    /// Instance facade over static ParseDatabase queries: each method forwards its arguments
    /// unchanged and returns the task without awaiting it, so results and exceptions surface where
    /// the caller awaits.
    /// </summary>
    public class ParseManager
    {
        public Task<List<StrainsModel>> GetSearchFlavorDataAsync(string searchinfo)
        {
            return ParseDatabase.SearchFlavorsDataAsync(searchinfo);
        }
        public Task<StrainsModel> GetSelectedStrainDataAsync()
        {
            return ParseDatabase.SelectedStrainDataAsync();
        }
        public Task<List<StrainsModel>> GetSingleOilAsync(string searchinfo)
        {
            return ParseDatabase.RefreshSingleOilDataAsync(searchinfo);
        }
        public Task<List<StrainsModel>> GetConditionStrainAsync(string condition)
        {
            return ParseDatabase.findstrainforconditionsDataASync(condition);
        }
        public Task<List<StrainsModel>> GetsymptomStrainAsync(string symptom)
        {
            return ParseDatabase.findstrainforsymptomsDataASync(symptom);
        }
        public Task<List<StrainsModel>> GetOilBlendsAsync(string searchinfo)
        {
            return ParseDatabase.RefreshSymptomsDefinitionSearchDataAsync(searchinfo);
        }
        public Task<List<StrainsModel>> GetChartsAsync(string searchinfo)
        {
            return ParseDatabase.RefreshChartsDataAsync(searchinfo);
        }
        public Task<List<StrainsModel>> GetSearchConditionsAsync(string searchinfo)
        {
            return ParseDatabase.RefreshConditionDefinitionSearchDataAsync(searchinfo);
        }
        public Task<List<StrainsModel>> GetSearchSymptomsAsync(string searchinfo)
        {
            return ParseDatabase.RefreshSymptomsDefinitionSearchDataAsync(searchinfo);
        }
        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetIndexSingleOilDataAsync()
        {
            return ParseDatabase.RefreshIndexSingleOilDataAsync();
        }
        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetStrainTypeFilter(string straintype)
        {
            return ParseDatabase.straintypefilter(straintype);
        }
        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetIndexFlavorStrainDataAsync()
        {
            return ParseDatabase.RefreshIndexFlavorStrainDataAsync();
        }
        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetIndexSymptomsDataAsync()
        {
            return ParseDatabase.IndexSymptomsDataAsync();
        }
        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetIndexFlavorsDataAsync()
        {
            return ParseDatabase.IndexFlavorsDataAsync();
        }
        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetIndexConditionsDataAsync()
        {
            return ParseDatabase.IndexConditionsDataAsync();
        }
        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetIndexChartsAsync()
        {
            return ParseDatabase.RefreshIndexChartsDataAsync();
        }
        public Task<List<StrainsModel>> GetCompleteSingleOilAsync(string searchinfo)
        {
            return ParseDatabase.RefreshCompleteSingleOilDataAsync(searchinfo);
        }

        public Task<System.Collections.ObjectModel.ObservableCollection<StrainsModel>> GetCompleteIndexStrainListDataAsync(int index, int count)
        {
            return ParseDatabase.GetCompleteIndexStrainListDataAsync(index, count);
        }

        public Task<StrainsModel> GetCompleteSelectedStrainDataAsync(string strainname)
        {
            return ParseDatabase.CompleteSelectedStrainDataAsync(strainname);
        }
        public Task<StrainsModel> GetStrainOfDayAsync()
        {
            return ParseDatabase.GetStrainOfDayAsync();
        }
        public Task<List<StrainsModel>> GetDashboardStrainTypeListAsync(string strainType)
        {
            return ParseDatabase.GetDashboardStrainType(strainType);
        }

        public Task<List<StrainsModel>> GetDashboardConditionDataASync(string conditionName)
        {
            return ParseDatabase.GetDashboardConditionDataASync(conditionName);
        }

        public Task<List<StrainsModel>> GetDashboardSymptomDataASync(string symptomName)
        {
            return ParseDatabase.GetDashboardSymptomDataASync(symptomName);
        }

        public Task<List<StrainsModel>> GetDashboardEffectsDataASync(string effectsName)
        {
            return ParseDatabase.GetDashboardEffectsDataASync(effectsName);
        }

        public Task<List<StrainsModel>> FilteredStrainList(List<string> effects, List<string> conditions, List<string> symptoms, string straintype)
        {
            return ParseDatabase.FilteredStrainList(effects, conditions, symptoms, straintype);
        }

        public Task<System.Collections.ObjectModel.ObservableCollection<Grouping<object, StrainsModel>>> GetConditionsSymptomsStrains(string searchtext)
        {
            return ParseDatabase.GetConditionsSymptomsStrains(searchtext);
        }

        public Task<List<StrainsModel>> GetStrainTypeAsync(string straintype)
        {
            return ParseDatabase.FindStrainTypeStrains(straintype);
        }

        public Task<List<StrainsModel>> GetEffectsAsync(string effect)
        {
            return ParseDatabase.FindEffectsStrains(effect);
        }
    }

    /// <summary>
    /// Saved-strain store over one SQLite connection; the true argument makes sqlite-net store
    /// DateTime values as ticks.
    /// </summary>
    public class EssentialOilsDatabase
    {
        readonly SQLite.SQLiteAsyncConnection database;

        public EssentialOilsDatabase(string dbPath)
        {
            database = new SQLite.SQLiteAsyncConnection(dbPath, true);
            // Wait() blocks the caller until the table exists, so the migration and later queries
            // never run against a missing table; sqlite-net also adds columns that an existing
            // table lacks.
            database.CreateTableAsync<StrainsModel>().Wait();
            DatabaseManagement.TransferOldData(database);
        }

        public Task<List<StrainsModel>> GetItemsAsync()
        {
            return database.Table<StrainsModel>().ToListAsync();
        }

        /// <summary>
        /// Tries an insert first and falls back to an update on any exception, so saving a strain
        /// already stored under the same primary key overwrites it instead of failing; the result
        /// is the row count of whichever call ran.
        /// </summary>
        public async Task<int> SaveItemAsync(StrainsModel item)
        {
            try
            {
                return await database.InsertAsync(item);
            }
            catch
            {
                return await database.UpdateAsync(item);
            }
        }

        public Task<int> DeleteItemAsync(StrainsModel item)
        {
            return database.DeleteAsync(item);
        }
    }
    /// <summary>
    /// Notes store with the same table shape; unlike EssentialOilsDatabase, saving only inserts, so
    /// callers change an existing note through UpdateItemAsync.
    /// </summary>
    public class NotesDatabase
    {
        readonly SQLite.SQLiteAsyncConnection notesdatabase;

        public NotesDatabase(string dbPath)
        {
            notesdatabase = new SQLite.SQLiteAsyncConnection(dbPath, true);
            notesdatabase.CreateTableAsync<StrainsModel>().Wait();
            DatabaseManagement.TransferOldData(notesdatabase);
        }

        public Task<List<StrainsModel>> GetItemsAsync()
        {
            return notesdatabase.Table<StrainsModel>().ToListAsync();
        }

        public Task<int> SaveItemAsync(StrainsModel item)
        {
            return notesdatabase.InsertAsync(item);
        }

        public Task<int> DeleteItemAsync(StrainsModel item)
        {
            return notesdatabase.DeleteAsync(item);
        }

        public Task<int> UpdateItemAsync(StrainsModel item)
        {
            return notesdatabase.UpdateAsync(item);
        }
    }

    /// <summary>
    /// Ratings store over its own file; lookups by strain go through the name2 column.
    /// </summary>
    public class StrainRatingDatabase
    {
        readonly SQLite.SQLiteAsyncConnection strainratingdatabase;

        public StrainRatingDatabase(string dbPath)
        {
            strainratingdatabase = new SQLite.SQLiteAsyncConnection(dbPath, true);
            strainratingdatabase.CreateTableAsync<StrainsModel>().Wait();
            DatabaseManagement.TransferOldData(strainratingdatabase);
        }

        /// <summary>
        /// Returns the score of the first row whose name2 equals the given name, or 0.0 when no row
        /// matches, so an unrated strain and a zero rating read the same.
        /// </summary>
        public async Task<double> GetRatingAsync(String name)
        {
            var rating = await strainratingdatabase.Table<StrainsModel>().Where(x => x.name2 == name).FirstOrDefaultAsync();

            if (rating != null)
            {
                return rating.ratingscore;
            }
            else
            {
                return 0.0;
            }
        }

        public async Task<List<StrainsModel>> GetRatingsAsync()
        {
            return await strainratingdatabase.Table<StrainsModel>().ToListAsync();
        }

        /// <summary>
        /// InsertOrReplace replaces the stored row when its primary key already exists instead of
        /// adding a second row.
        /// </summary>
        public Task<int> SaveRatingAsync(StrainsModel item)
        {
            return strainratingdatabase.InsertOrReplaceAsync(item);
        }

        public Task<int> DeleteRatingAsync(StrainsModel item)
        {
            return strainratingdatabase.DeleteAsync(item);
        }
    }
}
