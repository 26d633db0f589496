using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using elvotor;
using elvotor.AppConstants;
using elvotor.Interface;
using elvotor.Interfaces;
using elvotor.Linux;
using Firebase.Database;
using Firebase.Database.Query;
using FormsHost;
using Plugin.InAppBilling;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace Elvotor.Tests
{
    // E11-E21: ratings, saves, My Strains, notes, health, flavors and unopened pages, chat, purchase, rating prompt,
    // sync and analytics, each from the head's start, signed out past the onboarding unless said otherwise.
    public class JobsE11toE21Tests
    {
        // E11: a typed rating is kept in half stars, shown again when the strain is opened again and as stars in My Strains.
        [Fact]
        public void RatingKeptInHalfStarsShownAgainAndInMyStrains()
        {
            var screen = SignedOut("rate");
            Open(screen, "Blue Dream");
            screen.Do("type Rating 3.7");
            screen.Do("wait 1300");
            screen.Do("back");
            Open(screen, "Blue Dream");
            Assert.Contains("★★★½☆ 3.5/5", screen.Text);
            Assert.Contains("Your Rating", screen.Text);
            screen.Do("tap saveicon.png");
            Assert.Contains("Image \"star35.png\"", screen.Do("tap My Strains"));
            Program.Quit(screen);
        }

        // The stars My Strains shows for each half-star rating.
        [Theory]
        [InlineData(0.5, "star05.png")]
        [InlineData(2.5, "star25.png")]
        [InlineData(4.0, "star40.png")]
        [InlineData(5.0, "star50.png")]
        public void StarPickerShowsTheHalfStarImage(double rating, string image)
        {
            Assert.Equal(image, ((FileImageSource)new StarPicker().Convert(rating, typeof(ImageSource), null, null)).File);
        }

        // E12: save and unsave; past the free limit the purchase is offered, the billing stand-in answers unpaid and the save is refused.
        [Fact]
        public void SaveUnsaveAndPastFreeLimitUnpaidSaveRefused()
        {
            var screen = SignedOut("save");
            Open(screen, "Girl Scout Cookies");
            Assert.Contains("saveicon_filled.png", screen.Do("tap saveicon.png"));
            Assert.Contains("Image \"saveicon.png\"", screen.Do("tap saveicon_filled.png"));
            screen.Do("back");
            Assert.DoesNotContain("Girl Scout Cookies", screen.Do("tap My Strains"));

            SaveThroughService(Constants.FreeUsesLimit);
            Open(screen, "Girl Scout Cookies");
            Assert.Contains("[alert] Limit Reached", screen.Do("tap saveicon.png"));
            Assert.Contains("Image \"saveicon.png\"", screen.Do("answer Upgrade"));
            screen.Do("back");
            Assert.DoesNotContain("Girl Scout Cookies", screen.Do("tap My Strains"));
            Assert.Equal(Constants.FreeUsesLimit, Saved().Count);
            Program.Quit(screen);
        }

        // E13: My Strains lists saved strains, deletes by the swipe action, refreshes, quick adds with "+" and toasts.
        [Fact]
        public void MyStrainsDeleteRefreshAndQuickAdd()
        {
            var screen = SignedOut("mystrains");
            SaveThroughService(2);
            var list = screen.Do("tap My Strains");
            Assert.Contains("Blue Dream", list);
            Assert.Contains("OG Kush", list);
            screen.Do("tap Delete");
            Assert.Single(Saved());
            list = screen.Do("tap RefreshView");
            Assert.DoesNotContain("Blue Dream", list);
            Assert.Contains("OG Kush", list);

            Assert.Contains("QuickStrainAddPage", screen.Do("tap 7"));
            screen.Do("type Search strains blue");
            var toast = Console(() => screen.Do("tap Blue Dream"));
            Assert.Contains("[toast] Strain saved!", toast);
            Assert.Contains("MyStrainsPage", screen.Text);
            Assert.Contains("Blue Dream", screen.Text);

            screen.Do("tap 7");
            screen.Do("type Search strains kush");
            Assert.Contains("[alert] Strain already saved", screen.Do("tap OG Kush"));
            Assert.Equal(2, Saved().Count);
            Program.Quit(screen);
        }

        // E14: a note added from a strain's page, listed, edited, quick added from the grouped search; past the free limit refused unpaid.
        [Fact]
        public void NotesAddEditListQuickAddAndFreeLimit()
        {
            var screen = SignedOut("notes");
            Open(screen, "Blue Dream");
            Slow(screen, "tap 7");
            screen.Do("type 8 Calm evening");
            Slow(screen, "tap Save");
            Assert.Contains("Calm evening", screen.Do("tap My Notes"));
            screen.Do("tap Blue Dream");
            screen.Do("type 8 Calm evening, sweet");
            Assert.Contains("Calm evening, sweet", screen.Do("tap Save"));

            screen.Do("tap 7");
            screen.Do("type Search strain, condition, or symptom anx");
            screen.Do("tap Anxiety");
            screen.Do("type 8 Breathe first");
            var toast = Console(() => screen.Do("tap Save"));
            Assert.Contains("[toast] Note Saved!", toast);
            Assert.Contains("Breathe first", screen.Text);
            Assert.Equal(2, Notes().Count);

            foreach (var name in new[] { "Stress", "Pain", "Insomnia" })
                Host.OnUi(() => Service.PostStrainNoteAsync(new StrainsModel { Shortname = name, name2 = name, Notes = "n" })).Wait();
            screen.Do("tap 7");
            screen.Do("type Search strain, condition, or symptom migr");
            screen.Do("tap Migraines");
            screen.Do("type 8 Dark room");
            Assert.Contains("[alert] Limit Reached", screen.Do("tap Save"));
            screen.Do("answer Upgrade");
            Assert.Equal(Constants.FreeUsesLimit, Notes().Count);
            Program.Quit(screen);
        }

        // E15: conditions and symptoms grouped by letter, searched, opened with description, best strains and note button.
        [Fact]
        public void HealthConditionsAndSymptomsSearchedAndOpened()
        {
            var screen = SignedOut("health");
            var health = screen.Do("tap Health");
            Assert.Contains("Label \"A\"", health);
            Assert.Contains("Anxiety", health);
            Assert.DoesNotContain("Anxiety", screen.Do("type Search mig"));
            var condition = screen.Do("tap Migraines");
            Assert.Contains("ConditionTemplate \"Migraines\"", condition);
            Assert.Contains("Recurring, intense headaches", condition);
            Assert.Contains("Jack Herer", condition);
            Assert.Contains("StrainsTemplate \"Jack Herer\"", screen.Do("tap Jack Herer"));
            screen.Do("back");
            screen.Do("back");

            screen.Do("tap Symptoms");
            Assert.DoesNotContain("Cramps", screen.Do("type Search pain"));
            var symptom = screen.Do("tap Pain");
            Assert.Contains("SymptomTemplate \"Pain\"", symptom);
            Assert.Contains("Granddaddy Purple", symptom);
            screen.Do("tap 7");
            screen.Do("type 8 Stretch");
            screen.Do("tap Save");
            Assert.Contains(Notes(), n => n.Shortname == "Pain" && n.Notes == "Stretch");
            Program.Quit(screen);
        }

        // E16: the pages no menu opens still open when pushed and do what their code does (flavors through the home page).
        [Fact]
        public void PagesNoMenuOpensOpenAndWork()
        {
            var screen = SignedOut("pages");
            Assert.Contains("FLAVORS/SMELL", Push(screen, () => new HomePage()));
            var flavors = screen.Do("tap FLAVORS/SMELL");
            Assert.Contains("FlavorsListPage", flavors);
            Assert.Contains("Berry", flavors);
            var strains = screen.Do("tap Grape");
            Assert.Contains("FlavorStrainPage", strains);
            Assert.Contains("Granddaddy Purple", strains);
            Assert.Contains("StrainsTemplate \"Granddaddy Purple\"", screen.Do("tap Granddaddy Purple"));

            Push(screen, () => new MedicalUsagePage());
            Assert.Contains("Anxiety", screen.Do("tap Conditions"));
            Assert.Contains("ConditionTemplate \"Anxiety\"", screen.Do("tap Anxiety"));
            Push(screen, () => new MedicalUsagePage());
            Assert.Contains("Insomnia", screen.Do("tap Symptoms"));
            Assert.Contains("SymptomTemplate \"Insomnia\"", screen.Do("tap Insomnia"));

            Assert.Contains("Take notes", Push(screen, () => new NewFeaturePage()));
            Assert.Contains("ImageSource.FromResource", Push(screen, () => new EmbeddedImages()));

            Host.OnUi(() => PopupNavigation.Instance.PushAsync(new StrainRatingManager { BindingContext = new StrainsModel { Shortname = "Jack Herer", name2 = "jack herer" } }));
            Assert.Contains("not available in this version", screen.Do("wait 300"));
            screen.Do("tap Got it");
            Assert.Contains(Saved(), s => s.name2 == "jack herer");
            Program.Quit(screen);
        }

        // E17: the first-open notice once, a message answered by the assistant stand-in with suggestions, a suggestion opens its strain.
        [Fact]
        public void ChatAnswersWithSuggestionsThatOpenTheStrain()
        {
            var port = FreePort();
            using (AssistantServer.Server.Start(port))
            {
                Environment.SetEnvironmentVariable("ASSISTANT_URL", $"http://127.0.0.1:{port}/");
                try
                {
                    var screen = SignedOut("chat");
                    Assert.Contains("[alert] Welcome to ElvoTor Chat!", screen.Do("tap 7"));
                    screen.Do("answer Ok");
                    screen.Do("back");
                    Assert.DoesNotContain("[alert]", screen.Do("tap 7"));
                    screen.Do("type Type a message... something for sleep");
                    var answer = screen.Do("wait 1500");
                    Assert.Contains("You: something for sleep", answer);
                    Assert.Contains("Button \"Northern Lights\"", answer);
                    Assert.Contains("StrainsTemplate \"Northern Lights\"", screen.Do("tap Northern Lights"));
                    Program.Quit(screen);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("ASSISTANT_URL", null);
                }
            }
        }

        // E18: unpaid purchase and restore from the flyout leave the ads; a paid store (tests only) hides them and lifts the free limit.
        [Fact]
        public void PurchaseFromFlyoutUnpaidKeepsAdsPaidHidesAdsAndLiftsLimit()
        {
            var screen = SignedOut("purchase");
            screen.Do("tap Menu");
            screen.Do("tap Get full access");
            screen.Do("answer Purchase");
            screen.Do("tap Menu");
            Assert.Contains("[alert] Nothing to restore", screen.Do("tap Restore existing purchases"));
            screen.Do("answer Ok");
            Assert.True(Constants.ShowAd);
            Assert.Contains("[ad]", screen.Do("tap My Strains"));

            var unpaid = CrossInAppBilling.Current;
            CrossInAppBilling.Current = new PaidBilling();
            try
            {
                screen.Do("tap Menu");
                screen.Do("tap Get full access");
                screen.Do("answer Purchase");
                Assert.False(Constants.ShowAd);
                SaveThroughService(Constants.FreeUsesLimit);
                Open(screen, "Girl Scout Cookies");
                Assert.DoesNotContain("[ad]", screen.Text);
                Assert.DoesNotContain("[alert]", screen.Do("tap saveicon.png"));
                Assert.Equal(Constants.FreeUsesLimit + 1, Saved().Count);
                Program.Quit(screen);

                screen = SignedOut("restore");
                Push(screen, () => new HomePage());
                screen.Do("tap csgtitle.png");
                Assert.Contains("[alert] Restore Successful", screen.Do("answer Ok"));
                Assert.False(Constants.ShowAd);
                Program.Quit(screen);
            }
            finally
            {
                CrossInAppBilling.Current = unpaid;
            }
        }

        // E19: the rating prompt on a save from the second launch on, until it was answered for this version.
        [Fact]
        public void RatingPromptOncePerVersion()
        {
            var screen = SignedOut("prompt");
            Open(screen, "Blue Dream");
            Assert.DoesNotContain("[alert]", screen.Do("tap saveicon.png"));
            Program.Quit(screen);

            screen = Later(screen, "prompt");
            Open(screen, "OG Kush");
            Assert.Contains("[alert] Loving ElvoTor?", screen.Do("tap saveicon.png"));
            var launched = Console(() => screen.Do("answer Ok"));
            Assert.Contains("[launcher] " + Constants.AppStoreLink, launched);
            Program.Quit(screen);

            screen = Later(screen, "prompt");
            Open(screen, "Jack Herer");
            Assert.DoesNotContain("[alert]", screen.Do("tap saveicon.png"));
            Program.Quit(screen);
        }

        // E20: saves, ratings and notes made signed out are read from SQLite and the cache, and uploaded after sign-in.
        [Fact]
        public void SignedOutDataUploadedAfterSignIn()
        {
            var screen = SignedOut("sync");
            Open(screen, "Jack Herer");
            screen.Do("tap saveicon.png");
            screen.Do("type Rating 4.5");
            screen.Do("wait 1300");
            screen.Do("tap 7");
            screen.Do("type 8 Clear head");
            screen.Do("tap Save");
            Assert.Equal(4.5, Host.OnUi(() => App.StrainRateDB.GetRatingAsync("jack herer")).Result);
            Assert.Contains(Saved(), s => s.name2 == "jack herer");

            screen.Do("tap Menu");
            screen.Do("tap Log In");
            screen.Do("tap Sign Up");
            screen.Do("type Email Address sync@example.org");
            screen.Do("type Password secret1");
            screen.Do("type Re-enter Password secret1");
            screen.Do("tap 4");
            screen.Do("tap 7");
            Assert.Contains("DashboardPage", screen.Do("answer Yes"));
            var uid = DependencyService.Get<IFirebaseAuthenticator>().GetUID();
            var cloud = new FirebaseClient(FirebaseConstants.FirebaseDatabaseLink, new FirebaseOptions { AuthTokenAsyncFactory = () => DependencyService.Get<IFirebaseAuthenticator>().GetToken() });
            Assert.Contains(cloud.Child("SavedStrains").Child(uid).OnceAsync<StrainsModel>().Result, s => s.Object.name2 == "jack herer");
            Assert.Contains(cloud.Child("StrainRatings").Child(uid).OnceAsync<StrainsModel>().Result, s => s.Object.ratingscore == 4.5);
            Assert.Contains(cloud.Child("StrainNotes").Child(uid).OnceAsync<StrainsModel>().Result, s => s.Object.Notes == "Clear head");
            Assert.Contains("Clear head", screen.Do("tap My Notes"));
            Program.Quit(screen);
        }

        // E20: an old OilsItem table is moved into the strains table when the database opens.
        [Fact]
        public void OldOilsItemTableMigrated()
        {
            var screen = SignedOut("migrate");
            Program.Quit(screen);
            var file = Path.Combine(Host.AppData, "savedstrainDB.db3");
            using (var old = new SQLite.SQLiteConnection(file))
            {
                old.CreateTable<OilsItem>();
                old.Insert(new OilsItem { Shortname = "Sour Diesel", name2 = "sour diesel" });
            }
            screen = Later(screen, "migrate");
            screen.Do("wait 500");
            Assert.Contains("Sour Diesel", screen.Do("tap My Strains"));
            using (var migrated = new SQLite.SQLiteConnection(Path.Combine(Host.AppData, "savedstrainDB.db3")))
            {
                Assert.Empty(migrated.GetTableInfo("OilsItem"));
            }
            Program.Quit(screen);
        }

        // E21: events reach the head's analytics service with the names of AnalyticsOptions.
        [Fact]
        public void AnalyticsEventsReachTheService()
        {
            var screen = SignedOut("analytics");
            screen.Do("tap Health");
            screen.Do("tap Anxiety");
            var log = File.ReadAllText(Path.Combine(Host.AppData, "analytics.log"));
            Assert.Contains("condition_selected view_name=HealthPage, condition_selected=Anxiety", log);
            Program.Quit(screen);
        }

        // The billing store a test may put in place: every purchase made, and found again on restore.
        sealed class PaidBilling : IInAppBilling
        {
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null) =>
                Task.FromResult(new InAppBillingPurchase { ProductId = productId });

            public Task<System.Collections.Generic.IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult<System.Collections.Generic.IEnumerable<InAppBillingPurchase>>(new[] { new InAppBillingPurchase { ProductId = Constants.InAppProductId } });

            public Task DisconnectAsync() => Task.CompletedTask;
        }

        static IFirebaseService Service => DependencyService.Get<IFirebaseService>();

        static System.Collections.Generic.List<StrainsModel> Saved() => Host.OnUi(() => Service.GetSavedStrainsAsync()).Result;

        static System.Collections.Generic.List<StrainsModel> Notes() => Host.OnUi(() => Service.GetStrainNotesAsync()).Result;

        // Saves the first strains of the data file through the app's service, as the strain pages do.
        static void SaveThroughService(int count)
        {
            foreach (var name in new[] { "blue dream", "og kush", "granddaddy purple", "northern lights", "sour diesel", "jack herer" }.Where(n => !Saved().Exists(s => s.name2 == n)).Take(count - Saved().Count))
            {
                Host.OnUi(async () => await Service.PostSavedStrainAsync(await App.parseManager.GetCompleteSelectedStrainDataAsync(name))).Wait();
            }
        }

        // Through the Strains tab's search.
        static void Open(Screen screen, string strain)
        {
            screen.Do("tap Strains");
            screen.Do("type Search for strains " + strain);
            Assert.Contains($"StrainsTemplate \"{strain}\"", screen.Do("tap " + strain));
        }

        // A step whose work waits on the databases longer than the screen's idle window.
        static string Slow(Screen screen, string command)
        {
            screen.Do(command);
            return screen.Do("wait 500");
        }

        static string Push(Screen screen, Func<Page> create)
        {
            Host.OnUi(() => ((TabbedPage)((Xamarin.Forms.MasterDetailPage)screen.App.MainPage).Detail).CurrentPage.Navigation.PushAsync(create()));
            return screen.Do("wait 300");
        }

        static string Console(Func<string> act)
        {
            var output = System.Console.Out;
            var captured = new StringWriter();
            System.Console.SetOut(captured);
            try
            {
                act();
            }
            finally
            {
                System.Console.SetOut(output);
            }
            return captured.ToString();
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // A fresh folder, first launch past the onboarding, then "Skip for now" to the tabs, signed out.
        static Screen SignedOut(string name)
        {
            NewProcess();
            var screen = Program.Start(Path.Combine(Path.GetTempPath(), $"elvotor-{name}-{Guid.NewGuid():N}"));
            for (int slide = 0; slide < 4 && screen.Text.Contains("OnboardingPage"); slide++)
            {
                screen.Do(screen.Text.Contains("Get Started") ? "tap Get Started" : "tap Next");
            }
            screen.Do("tap Skip for now");
            screen.Do("answer Yes");
            screen.Do("answer Ok");
            Assert.Contains("DashboardPage", screen.Text);
            return screen;
        }

        // A later launch on the data the last one left (a folder of its own, as the platform tracks versions once per folder).
        static Screen Later(Screen last, string name)
        {
            var later = Path.Combine(Path.GetTempPath(), $"elvotor-{name}-{Guid.NewGuid():N}");
            Directory.CreateDirectory(later);
            foreach (var file in Directory.GetFiles(Host.AppData))
            {
                File.Copy(file, Path.Combine(later, Path.GetFileName(file)));
            }
            NewProcess();
            var screen = Program.Start(later);
            if (screen.Text.Contains("SignInPage"))
            {
                screen.Do("tap Skip for now");
                screen.Do("answer Yes");
                screen.Do("answer Ok");
            }
            return screen;
        }

        // What a new process starts with: the app's databases not yet opened, its keys not yet suffixed with the version, no prompt shown.
        static void NewProcess()
        {
            foreach (var field in new[] { "database", "notesdatabase", "strainratingdatabase" })
            {
                typeof(App).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            typeof(RatingManager).GetField("ShowedPrompt", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            Constants.popupversion = "Popup";
            Constants.AppOpenedCount = "AppOpenedCount";
            Constants.CurrentVersionStrainSaves = "Saves";
        }
    }
}
