/*
 * Runs jobs E11 to E21 end to end: each test launches the app's head into its own app-data folder,
 * drives the text screen with commands such as "tap", "type", "answer", "back" and "wait", and
 * waits with Until or the local Do for the text it expects. App state is checked beside the screen
 * through IFirebaseService called on Host.OnUi, and through the SQLite file, the cloud and
 * analytics.log in Host.AppData. Most tests start from SignedOut, which calls NewProcess to drop
 * the statics of earlier tests; those that relaunch use LaterSignedOut or Later on the same folder
 * after Program.Quit. The process-wide billing store and ASSISTANT_URL, which two tests swap, are
 * put back in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
using static Elvotor.Tests.Launch;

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
            // 3.7 is typed but 3.5 is awaited, since the rating is kept in half stars; it is read
            // through Host.OnUi like the other app-service calls in these tests.
            Until(screen, () => Host.OnUi(() => App.StrainRateDB.GetRatingAsync("blue dream")).Result == 3.5);
            screen.Do("back");
            Open(screen, "Blue Dream");
            // The stars are drawn as five symbols: 3.5 gives three full stars, one half star and
            // one empty one, followed by the number out of 5.
            Assert.Contains("★★★½☆ 3.5/5", Do(screen, "wait 100", "3.5/5"));
            Assert.Contains("Your Rating", screen.Text);
            // Saving the strain gives My Strains a row to show the rating on; the star image's
            // name holds the rating without its point, star35 for 3.5.
            screen.Do("tap saveicon.png");
            Until(screen, () => Saved().Count == 1);
            Assert.Contains("Image \"star35.png\"", Do(screen, "tap My Strains", "star35.png"));
            Program.Quit(screen);
        }

        // E12: save and unsave; past the free limit the purchase is offered, the billing stand-in answers unpaid and the save is refused.
        [Fact]
        public void SaveUnsaveAndPastFreeLimitUnpaidSaveRefused()
        {
            var screen = SignedOut("save");
            Open(screen, "Girl Scout Cookies");
            screen.Do("tap saveicon.png");
            Until(screen, () => Saved().Count == 1);
            // Once saved, the page shows the filled icon, so the same button is tapped by its new
            // image name to unsave.
            screen.Do("tap saveicon_filled.png");
            Until(screen, () => Saved().Count == 0);
            Assert.Contains("Image \"saveicon.png\"", screen.Text);

            // With nothing saved, this saves exactly Constants.FreeUsesLimit strains from the
            // start of SaveThroughService's list, filling the free quota.
            SaveThroughService(Constants.FreeUsesLimit);
            // a strain saved again is kept once
            Assert.True(Host.OnUi(async () => await Service.PostSavedStrainAsync(await App.parseManager.GetCompleteSelectedStrainDataAsync("blue dream"))).Result);
            screen.Do("back");
            Open(screen, "Girl Scout Cookies");
            // One more save past the quota brings up the limit alert instead of saving; Do waits
            // until it is printed.
            Do(screen, "tap saveicon.png", "[alert] Limit Reached");
            // Upgrade goes to the billing store, which answers unpaid here, so the icon stays
            // unfilled and the count below stays at the limit with Girl Scout Cookies left out.
            Assert.Contains("Image \"saveicon.png\"", Do(screen, "answer Upgrade", "Image \"saveicon.png\""));
            Assert.Equal(Constants.FreeUsesLimit, Saved().Count);
            Assert.DoesNotContain(Saved(), s => s.name2 == "girl scout cookies");
            Program.Quit(screen);
        }

        // E13: My Strains lists saved strains, deletes by the swipe action, refreshes, quick adds with "+" and toasts.
        [Fact]
        public void MyStrainsDeleteRefreshAndQuickAdd()
        {
            var screen = SignedOut("mystrains");
            // Saves blue dream and og kush, the first two names of SaveThroughService's list,
            // before My Strains is opened.
            SaveThroughService(2);
            Assert.Contains("Blue Dream", Do(screen, "tap My Strains", "OG Kush"));
            // The first Delete tapped is expected to remove Blue Dream; the check after the
            // refresh is what confirms which row went.
            screen.Do("tap Delete");
            Until(screen, () => Saved().Count == 1);
            screen.Do("tap RefreshView");
            var list = Until(screen, () => screen.Text.Contains("OG Kush") && !screen.Text.Contains("Blue Dream"));
            Assert.DoesNotContain("Blue Dream", list);

            // Target 7 here is the "+" of My Strains, opening the quick-add search page.
            Assert.Contains("QuickStrainAddPage", screen.Do("tap 7"));
            Do(screen, "type Search strains blue", "Blue Dream");
            // Printed collects what is printed while the action runs, so the toast, which appears
            // only as printed output, is waited for inside it rather than on the screen text.
            var toast = Printed(printed => { screen.Do("tap Blue Dream"); Until(screen, () => printed.ToString().Contains("[toast]")); });
            Assert.Contains("[toast] Strain saved!", toast);
            Assert.Contains("Blue Dream", Do(screen, "wait 100", "Blue Dream"));

            // OG Kush is still saved, so adding it again is refused with an alert and the count
            // stays at two.
            screen.Do("tap 7");
            Do(screen, "type Search strains kush", "OG Kush");
            Assert.Contains("[alert] Strain already saved", Do(screen, "tap OG Kush", "[alert]"));
            Assert.Equal(2, Saved().Count);
            Program.Quit(screen);
        }

        // E14: a note added from a strain's page, listed, edited, quick added from the grouped search; past the free limit refused unpaid.
        [Fact]
        public void NotesAddEditListQuickAddAndFreeLimit()
        {
            var screen = SignedOut("notes");
            Open(screen, "Blue Dream");
            // On a strain's page target 7 opens the note editor; target 8 in the typed commands
            // below is its text box.
            Do(screen, "tap 7", "MyNoteEdit");
            screen.Do("type 8 Calm evening");
            // Saving returns to the strain page the editor was opened from.
            Do(screen, "tap Save", "StrainsTemplate");
            Assert.Contains("Calm evening", Do(screen, "tap My Notes", "Calm evening"));
            // Tapping the listed note opens the same editor with its text, and saving replaces it
            // rather than adding a note, as the count of two further down shows.
            Do(screen, "tap Blue Dream", "MyNoteEdit");
            screen.Do("type 8 Calm evening, sweet");
            Assert.Contains("Calm evening, sweet", Do(screen, "tap Save", "Calm evening, sweet"));

            // Handlers are taken before the quick-add and editor pages open and compared after
            // they close, so going through them must leave the set of ad handlers as it was.
            var handlers = AdHandlers();
            screen.Do("tap 7");
            Do(screen, "type Search strain, condition, or symptom anx", "Anxiety");
            Do(screen, "tap Anxiety", "MyNoteEdit");
            // Going back from the editor and opening Anxiety again checks that the same item can
            // be opened a second time from the search.
            screen.Do("back");
            Assert.Contains("MyNoteEdit", Do(screen, "tap Anxiety", "MyNoteEdit"));
            screen.Do("type 8 Breathe first");
            var toast = Printed(printed => { Do(screen, "tap Save", "Label \"Breathe first\""); Until(screen, () => printed.ToString().Contains("[toast]")); });
            Assert.Contains("[toast] Note Saved!", toast);
            // One note for Blue Dream, edited in place, and one for Anxiety.
            Assert.Equal(2, Notes().Count);
            Assert.Equal(handlers, AdHandlers());

            // Posted through the service rather than the screen, these three bring the notes from
            // two to five; the count check at the end expects Constants.FreeUsesLimit once the
            // next note is refused.
            foreach (var name in new[] { "Stress", "Pain", "Insomnia" })
                Host.OnUi(() => Service.PostStrainNoteAsync(new StrainsModel { Shortname = name, name2 = name, Notes = "n" })).Wait();
            screen.Do("tap 7");
            Do(screen, "type Search strain, condition, or symptom migr", "Migraines");
            Do(screen, "tap Migraines", "MyNoteEdit");
            screen.Do("type 8 Dark room");
            // At the limit, saving the Migraines note brings up the limit alert instead of storing
            // it.
            Do(screen, "tap Save", "[alert] Limit Reached");
            screen.Do("answer Upgrade");
            Assert.Equal(Constants.FreeUsesLimit, Notes().Count);
            Program.Quit(screen);
        }

        // E15: conditions and symptoms grouped by letter, searched, opened with description, best strains and note button.
        [Fact]
        public void HealthConditionsAndSymptomsSearchedAndOpened()
        {
            var screen = SignedOut("health");
            var handlers = AdHandlers();
            // The Health page lists conditions under letter headers, so the "A" header label is
            // printed above Anxiety.
            var health = Do(screen, "tap Health", "Anxiety");
            Assert.Contains("Label \"A\"", health);
            // Searching "mig" narrows the list: Migraines is awaited and Anxiety must be gone.
            Assert.DoesNotContain("Anxiety", Do(screen, "type Search mig", "Migraines"));
            // A condition's page shows its description and the strains listed for it; Jack Herer
            // is awaited as one of them.
            var condition = Do(screen, "tap Migraines", "Jack Herer");
            Assert.Contains("ConditionTemplate \"Migraines\"", condition);
            Assert.Contains("Recurring, intense headaches", condition);
            // Two backs return from the strain page to the condition and from there to the Health
            // list, where Migraines must open again.
            Do(screen, "tap Jack Herer", "StrainsTemplate \"Jack Herer\"");
            screen.Do("back");
            screen.Do("back");
            Assert.Contains("ConditionTemplate \"Migraines\"", Do(screen, "tap Migraines", "ConditionTemplate"));
            screen.Do("back");

            Do(screen, "tap Symptoms", "Cramps");
            Assert.DoesNotContain("Cramps", Do(screen, "type Search pain", "Pain"));
            var symptom = Do(screen, "tap Pain", "Granddaddy Purple");
            Assert.Contains("SymptomTemplate \"Pain\"", symptom);
            // On a symptom's page target 7 is the note button, and the note is kept with the
            // symptom's own name as Shortname.
            Do(screen, "tap 7", "MyNoteEdit");
            screen.Do("type 8 Stretch");
            screen.Do("tap Save");
            Until(screen, () => Notes().Count == 1);
            Assert.Contains(Notes(), n => n.Shortname == "Pain" && n.Notes == "Stretch");
            Do(screen, "back", "HealthPage");
            Assert.Contains("SymptomTemplate \"Pain\"", Do(screen, "tap Pain", "SymptomTemplate"));
            screen.Do("back");
            // The Health pages opened and closed above must leave the same ad handlers as before.
            Assert.Equal(handlers, AdHandlers());
            Program.Quit(screen);
        }

        // E16: the pages no menu opens still open when pushed and do what their code does (flavors through the home page).
        [Fact]
        public void PagesNoMenuOpensOpenAndWork()
        {
            var screen = SignedOut("pages");
            // the app was rated: the home page's buttons work still, and leave no ad handler behind
            Xamarin.Essentials.Preferences.Set(Constants.popupversion, true);
            var handlers = AdHandlers();
            // Push puts the page on the current tab's navigation stack, since no menu reaches
            // HomePage.
            Push(screen, () => new HomePage());
            Assert.Contains("MyNotesPage", Do(screen, "tap homepageicon2.png", "MyNotesPage"));
            screen.Do("back");
            // Two backs: from MyNotesPage to the pushed HomePage and from there to the tab's own
            // page.
            screen.Do("back");
            Assert.Equal(handlers, AdHandlers());
            // a condition or symptom opens again after going back from it
            foreach (var (button, item, page) in new[] { ("CONDITIONS", "Anxiety", "ConditionTemplate"), ("SYMPTOMS", "Insomnia", "SymptomTemplate") })
            {
                // A fresh HomePage is pushed on each pass so the button is tapped from the same
                // starting page.
                Push(screen, () => new HomePage());
                Do(screen, "tap " + button, item);
                Do(screen, "tap " + item, page);
                screen.Do("back");
                // The second opening is made inside Printed so any "[error]" line printed while
                // the page opens again is caught.
                Assert.DoesNotContain("[error]", Printed(_ => Do(screen, "tap " + item, page)));
                Assert.Contains($"{page} \"{item}\"", screen.Text);
            }
            // Push returns the screen text after its wait, so the pushed page's own buttons can be
            // checked at once.
            Assert.Contains("FLAVORS/SMELL", Push(screen, () => new HomePage()));
            var flavors = Do(screen, "tap FLAVORS/SMELL", "Berry");
            Assert.Contains("FlavorsListPage", flavors);
            // Picking a flavor opens the list of strains having it; Granddaddy Purple is awaited
            // for Grape.
            var strains = Do(screen, "tap Grape", "Granddaddy Purple");
            Assert.Contains("FlavorStrainPage", strains);
            Do(screen, "tap Granddaddy Purple", "StrainsTemplate \"Granddaddy Purple\"");

            // MedicalUsagePage reaches the same condition and symptom pages through its own two
            // buttons.
            Push(screen, () => new MedicalUsagePage());
            Do(screen, "tap Conditions", "Anxiety");
            Do(screen, "tap Anxiety", "ConditionTemplate \"Anxiety\"");
            Push(screen, () => new MedicalUsagePage());
            Do(screen, "tap Symptoms", "Insomnia");
            Do(screen, "tap Insomnia", "SymptomTemplate \"Insomnia\"");

            Assert.Contains("Take notes", Push(screen, () => new NewFeaturePage()));
            Assert.Contains("ImageSource.FromResource", Push(screen, () => new EmbeddedImages()));

            // The rating popup is pushed straight onto PopupNavigation with a model naming the
            // strain; its "Got it" button saves that strain, as the count and name2 checks show.
            Host.OnUi(() => PopupNavigation.Instance.PushAsync(new StrainRatingManager { BindingContext = new StrainsModel { Shortname = "Jack Herer", name2 = "jack herer" } }));
            Do(screen, "wait 100", "not available in this version");
            screen.Do("tap Got it");
            Until(screen, () => Saved().Count == 1);
            Assert.Contains(Saved(), s => s.name2 == "jack herer");

            // at the free limit the popup stays while it asks for the upgrade, and closes after it
            SaveThroughService(Constants.FreeUsesLimit);
            // Jack Herer is already saved, so SaveThroughService above added FreeUsesLimit minus
            // one more, leaving the quota exactly full when Girl Scout Cookies is offered.
            Host.OnUi(() => PopupNavigation.Instance.PushAsync(new StrainRatingManager { BindingContext = new StrainsModel { Shortname = "Girl Scout Cookies", name2 = "girl scout cookies" } }));
            Do(screen, "wait 100", "not available in this version");
            Assert.Contains("not available in this version", Do(screen, "tap Got it", "[alert] Limit Reached"));
            screen.Do("answer Cancel");
            Assert.DoesNotContain("not available in this version", Until(screen, () => !screen.Text.Contains("not available in this version")));
            Assert.Equal(Constants.FreeUsesLimit, Saved().Count);
            Program.Quit(screen);
        }

        // E17: the first-open notice once, a message answered by the assistant stand-in with suggestions, a suggestion opens its strain.
        [Fact]
        public void ChatAnswersWithSuggestionsThatOpenTheStrain()
        {
            // A port nothing listens on yet, for the assistant server this test starts.
            var port = FreePort();
            // The server lives only inside this using block; the environment variable pointing the
            // app at it is cleared in finally before the server stops.
            using (AssistantServer.Server.Start(port))
            {
                Environment.SetEnvironmentVariable("ASSISTANT_URL", $"http://127.0.0.1:{port}/");
                try
                {
                    var screen = SignedOut("chat");
                    // From the dashboard target 7 opens the chat; the welcome alert comes on its
                    // first opening only, so the second opening below must print none.
                    Assert.Contains("[alert] Welcome to ElvoTor Chat!", screen.Do("tap 7"));
                    screen.Do("answer Ok");
                    screen.Do("back");
                    Assert.DoesNotContain("[alert]", screen.Do("tap 7"));
                    screen.Do("type Type a message... something for sleep");
                    // The test waits until a suggestion button for Northern Lights is printed; by
                    // then the user's message is shown with a "You:" prefix.
                    var answer = Until(screen, () => screen.Text.Contains("Button \"Northern Lights\""));
                    Assert.Contains("You: something for sleep", answer);
                    Assert.Contains("Button \"Northern Lights\"", answer);
                    Do(screen, "tap Northern Lights", "StrainsTemplate \"Northern Lights\"");

                    // a failed request, then an unreachable service: no reply, and the typing line goes
                    screen.Do("back");
                    // First a path the running server does not serve, then a fresh free port where
                    // nothing listens, so the request fails in two ways.
                    foreach (var link in new[] { $"http://127.0.0.1:{port}/missing", $"http://127.0.0.1:{FreePort()}/" })
                    {
                        // Pointing this link at the address sends the message typed below there.
                        FirebaseConstants.StrainRecommendationLink = link;
                        // "wait 1500" gives the failing request time to end; neither an error line
                        // nor the typing line may remain after it.
                        var failed = Printed(_ => { screen.Do("type Type a message... hello"); screen.Do("wait 1500"); });
                        Assert.DoesNotContain("[error]", failed);
                        Assert.DoesNotContain("is typing", screen.Text);
                    }
                    Program.Quit(screen);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("ASSISTANT_URL", null);
                }
            }
        }

        // E18: unpaid purchase and restore from the flyout leave the ads; a paid store (tests only) hides them and lifts the
        // free limit; the home page's restore records the purchase as well.
        [Fact]
        public void PurchaseFromFlyoutUnpaidKeepsAdsPaidHidesAdsAndLiftsLimit()
        {
            var screen = SignedOut("purchase");
            // Buying through the flyout with the default billing store ends without a purchase,
            // and restoring finds nothing, so ads stay on.
            screen.Do("tap Menu");
            screen.Do("tap Get full access");
            screen.Do("answer Purchase");
            screen.Do("tap Menu");
            Do(screen, "tap Restore existing purchases", "[alert] Nothing to restore");
            screen.Do("answer Ok");
            Assert.True(Constants.ShowAd);
            Assert.Contains("[ad]", Do(screen, "tap My Strains", "[ad]"));

            // The default store is kept so finally can put it back even when an assertion fails,
            // because CrossInAppBilling.Current is static and read by every later test.
            var unpaid = CrossInAppBilling.Current;
            CrossInAppBilling.Current = new PaidBilling();
            try
            {
                screen.Do("tap Menu");
                screen.Do("tap Get full access");
                screen.Do("answer Purchase");
                // The test waits until Constants.ShowAd turns false after the purchase.
                Until(screen, () => !Constants.ShowAd);
                Assert.False(Constants.ShowAd);
                // With the purchase made, saving one strain past the free limit is allowed and no
                // alert is shown.
                SaveThroughService(Constants.FreeUsesLimit);
                Open(screen, "Girl Scout Cookies");
                Assert.DoesNotContain("[ad]", screen.Text);
                screen.Do("tap saveicon.png");
                Until(screen, () => Saved().Count > Constants.FreeUsesLimit);
                Assert.DoesNotContain("[alert]", screen.Text);
                Assert.Equal(Constants.FreeUsesLimit + 1, Saved().Count);

                // Removing preferences.json from the app-data folder drops every stored
                // preference, so the home page's restore below has to record the purchase again.
                File.Delete(Path.Combine(Host.AppData, "preferences.json"));
                Push(screen, () => new HomePage());
                // csgtitle.png on HomePage starts the restore; PaidBilling.GetPurchasesAsync
                // returns the product, so the restore succeeds.
                screen.Do("tap csgtitle.png");
                Do(screen, "answer Ok", "[alert] Restore Successful");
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
            // On the first launch in this folder a save shows no alert.
            var screen = SignedOut("prompt");
            Open(screen, "Blue Dream");
            screen.Do("tap saveicon.png");
            Until(screen, () => Saved().Count == 1);
            Assert.DoesNotContain("[alert]", screen.Text);
            Program.Quit(screen);

            // The second launch on the same data asks for a rating on the save; answering Ok opens
            // the store link, printed with "[launcher]", and the save still goes through.
            screen = LaterSignedOut();
            Open(screen, "OG Kush");
            Do(screen, "tap saveicon.png", "[alert] Loving ElvoTor?");
            var launched = Printed(printed => { screen.Do("answer Ok"); Until(screen, () => printed.ToString().Contains("[launcher]")); });
            Assert.Contains("[launcher] " + Constants.AppStoreLink, launched);
            Until(screen, () => Saved().Count == 2);
            Program.Quit(screen);

            // On a third launch the prompt, already answered for this version, does not come
            // again.
            screen = LaterSignedOut();
            Open(screen, "Jack Herer");
            screen.Do("tap saveicon.png");
            Until(screen, () => Saved().Count == 3);
            Assert.DoesNotContain("[alert]", screen.Text);
            Program.Quit(screen);
        }

        // E20: saves, ratings and notes made signed out are read from SQLite and the cache, and uploaded after sign-in.
        [Fact]
        public void SignedOutDataUploadedAfterSignIn()
        {
            var screen = SignedOut("sync");
            Open(screen, "Jack Herer");
            screen.Do("tap saveicon.png");
            Until(screen, () => Saved().Count == 1);
            // 4.5 is already on a half star, so it is kept as typed.
            screen.Do("type Rating 4.5");
            Until(screen, () => Host.OnUi(() => App.StrainRateDB.GetRatingAsync("jack herer")).Result == 4.5);
            Do(screen, "tap 7", "MyNoteEdit");
            screen.Do("type 8 Clear head");
            screen.Do("tap Save");
            Until(screen, () => Notes().Count == 1);
            Assert.Contains(Saved(), s => s.name2 == "jack herer");

            // The account is created through the flyout's Log In page; after the age question is
            // answered Yes the app is signed in on the dashboard.
            screen.Do("tap Menu");
            screen.Do("tap Log In");
            screen.Do("tap Sign Up");
            screen.Do("type Email Address sync@example.org");
            screen.Do("type Password secret1");
            screen.Do("type Re-enter Password secret1");
            screen.Do("tap 4");
            Do(screen, "tap 7", "[alert] Are you 21");
            Do(screen, "answer Yes", "DashboardPage");
            // The uid and a token from the app's authenticator let the test read the user's nodes
            // in the cloud with its own FirebaseClient.
            var uid = DependencyService.Get<IFirebaseAuthenticator>().GetUID();
            var cloud = new FirebaseClient(FirebaseConstants.FirebaseDatabaseLink, new FirebaseOptions { AuthTokenAsyncFactory = () => DependencyService.Get<IFirebaseAuthenticator>().GetToken() });
            // the upload runs beside the tabs' own loading: My Notes shows the note once it is in the cloud
            Until(screen, () => cloud.Child("StrainNotes").Child(uid).OnceAsync<StrainsModel>().Result.Any());
            Assert.Contains("Clear head", Do(screen, "tap My Notes", "Clear head"));
            // Each of the three nodes must hold what was made signed out: the save, the 4.5 rating
            // and the note.
            Assert.Contains(cloud.Child("SavedStrains").Child(uid).OnceAsync<StrainsModel>().Result, s => s.Object.name2 == "jack herer");
            Assert.Contains(cloud.Child("StrainRatings").Child(uid).OnceAsync<StrainsModel>().Result, s => s.Object.ratingscore == 4.5);
            Assert.Contains(cloud.Child("StrainNotes").Child(uid).OnceAsync<StrainsModel>().Result, s => s.Object.Notes == "Clear head");
            Program.Quit(screen);
        }

        // E20: what a signed-in user saved, rated and noted is in the cloud again at a later start.
        [Fact]
        public void SignedInDataThereAgainAtALaterStart()
        {
            // This test does not go through SignedOut, so it drops the statics itself before
            // signing up from the start-up sign-in page.
            NewProcess();
            var screen = AtSignIn(NewAppData("cloud"));
            screen.Do("tap Sign Up");
            screen.Do("type Email Address cloud@example.org");
            screen.Do("type Password secret1");
            screen.Do("type Re-enter Password secret1");
            screen.Do("tap 4");
            screen.Do("tap Sign Up");
            Do(screen, "answer Yes", "DashboardPage");
            Open(screen, "Jack Herer");
            screen.Do("tap saveicon.png");
            Until(screen, () => Saved().Count == 1);
            // The typed 4.5 is checked only at the later start, as star45.png in My Strains.
            screen.Do("type Rating 4.5");
            Do(screen, "tap 7", "MyNoteEdit");
            screen.Do("type 8 Clear head");
            screen.Do("tap Save");
            Until(screen, () => Notes().Count == 1);
            Program.Quit(screen);

            // Later(Host.AppData) starts the app again on the data this start left, where the
            // signed-in user's save, rating and note must show again.
            screen = Program.Start(Later(Host.AppData));
            Assert.Contains("Image \"star45.png\"", Do(screen, "tap My Strains", "star45.png"));
            Assert.Contains("Clear head", Do(screen, "tap My Notes", "Clear head"));
            Program.Quit(screen);
        }

        // E20: an old OilsItem table is moved into the strains table when the database opens.
        [Fact]
        public void OldOilsItemTableMigrated()
        {
            var screen = SignedOut("migrate");
            // Quitting first lets the test write the old table while the app is not running.
            Program.Quit(screen);
            var file = Path.Combine(Host.AppData, "savedstrainDB.db3");
            // An OilsItem table with one row is written into the strains database file the app
            // uses.
            using (var old = new SQLite.SQLiteConnection(file))
            {
                old.CreateTable<OilsItem>();
                old.Insert(new OilsItem { Shortname = "Sour Diesel", name2 = "sour diesel" });
            }
            // On the next start the row appears in My Strains, and GetTableInfo giving no columns
            // shows the OilsItem table is gone.
            screen = LaterSignedOut();
            Assert.Contains("Sour Diesel", Do(screen, "tap My Strains", "Sour Diesel"));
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
            Do(screen, "tap Health", "Anxiety");
            Do(screen, "tap Anxiety", "ConditionTemplate");
            // The head's analytics service writes each event as a line of analytics.log in the
            // app-data folder: the event name, then its parameters as key=value pairs.
            var log = File.ReadAllText(Path.Combine(Host.AppData, "analytics.log"));
            Assert.Contains("condition_selected view_name=HealthPage, condition_selected=Anxiety", log);
            Program.Quit(screen);
        }

        // The billing store a test may put in place: every purchase made, and found again on restore.
        sealed class PaidBilling : IInAppBilling
        {
            public Task<bool> ConnectAsync(bool enablePendingPurchases = true) => Task.FromResult(true);

            /// <summary>
            /// Any product asked for is bought at once, with no payment step.
            /// </summary>
            public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null, string obfuscatedProfileId = null) =>
                Task.FromResult(new InAppBillingPurchase { ProductId = productId });

            /// <summary>
            /// Whatever item type is asked, the restore finds one purchase of
            /// Constants.InAppProductId, so HomePage's restore in E18 reports success.
            /// </summary>
            public Task<System.Collections.Generic.IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
                Task.FromResult<System.Collections.Generic.IEnumerable<InAppBillingPurchase>>(new[] { new InAppBillingPurchase { ProductId = Constants.InAppProductId } });

            public Task DisconnectAsync() => Task.CompletedTask;
        }

        /// <summary>
        /// Resolved from DependencyService on each use rather than kept in a field.
        /// </summary>
        static IFirebaseService Service => DependencyService.Get<IFirebaseService>();

        /// <summary>
        /// Read through the app's service via Host.OnUi and blocked on with Result, so the test
        /// waits for the service's answer.
        /// </summary>
        static System.Collections.Generic.List<StrainsModel> Saved() => Host.OnUi(() => Service.GetSavedStrainsAsync()).Result;

        static System.Collections.Generic.List<StrainsModel> Notes() => Host.OnUi(() => Service.GetStrainNotesAsync()).Result;

        // Saves the first strains of the data file through the app's service, as the strain pages do.
        static void SaveThroughService(int count)
        {
            // Names already saved are passed over, and Take stops at count minus the saves already
            // there, worked out once before the loop; with Jack Herer saved and count 5, the five
            // other names are candidates and the first four, blue dream to northern lights, are
            // saved. A count at or below the saves already made saves nothing.
            foreach (var name in new[] { "blue dream", "og kush", "granddaddy purple", "northern lights", "sour diesel", "jack herer" }.Where(n => !Saved().Exists(s => s.name2 == n)).Take(count - Saved().Count))
            {
                Host.OnUi(async () => await Service.PostSavedStrainAsync(await App.parseManager.GetCompleteSelectedStrainDataAsync(name))).Wait();
            }
        }

        // Through the Strains tab's search.
        static void Open(Screen screen, string strain)
        {
            // Starts from the Strains tab each time so it works from any tab; the search text is
            // the strain's shown name, and the details page must carry that name.
            screen.Do("tap Strains");
            Do(screen, "type Search for strains " + strain, strain);
            Assert.Contains($"StrainsTemplate \"{strain}\"", Do(screen, "tap " + strain, "StrainsTemplate"));
        }

        /// <summary>
        /// Sends one command, then waits for the expected text and returns the screen text Until
        /// gives back, which the callers assert on.
        /// </summary>
        static string Do(Screen screen, string command, string expected)
        {
            screen.Do(command);
            return Until(screen, () => screen.Text.Contains(expected));
        }

        /// <summary>
        /// MainPage is cast to MasterDetailPage and its Detail to TabbedPage, so this works only
        /// once the tabs are up and throws InvalidCastException otherwise; the page goes on the
        /// current tab's stack and the 300 wait lets it be drawn before the text is returned.
        /// </summary>
        static string Push(Screen screen, Func<Page> create)
        {
            Host.OnUi(() => ((TabbedPage)((Xamarin.Forms.MasterDetailPage)screen.App.MainPage).Detail).CurrentPage.Navigation.PushAsync(create()));
            return screen.Do("wait 300");
        }

        /// <summary>
        /// Binding port 0 lets the system choose a free port; the listener is stopped at once, so
        /// the port is known to be free only at that moment and nothing listens on it until a
        /// server takes it.
        /// </summary>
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
            var screen = AtSignIn(NewAppData(name));
            SkipSignIn(screen);
            Assert.Contains("DashboardPage", Until(screen, "DashboardPage"));
            return screen;
        }

        // A later launch on the data the last one left, signed out again if it asks.
        static Screen LaterSignedOut()
        {
            var screen = Program.Start(Later(Host.AppData));
            if (screen.Text.Contains("SignInPage"))
            {
                SkipSignIn(screen);
            }
            return screen;
        }
    }
}
