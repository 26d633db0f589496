/*
 * Runs jobs E2 to E10 end to end on the text screen of the app's head: each test starts the app in
 * a fresh app-data folder named for its job, sends commands such as "tap", "type" and "answer",
 * and checks the printed screen text. xUnit builds a new instance for each test, so the
 * constructor's NewProcess runs before every one. Skipped reaches the tabs by skipping sign-in and
 * waits for the dashboard's frames; WithData does the same on an edited copy of the Parse sample
 * data, pointed to by PARSE_DATA only for that start. Number and Box pick numbered tap targets out
 * of the printed text by regex, while Top and All reach into the live Forms element tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using elvotor;
using elvotor.Data;
using elvotor.Helpers;
using elvotor.Interface;
using elvotor.Linux;
using elvotor.Model;
using elvotor.Views;
using FormsHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static Elvotor.Tests.Launch;

namespace Elvotor.Tests
{
    // E2-E10: onboarding, sign up, log in, Google/Apple sign-in, dashboard, strain list, filters, A-Z list, details,
    // each driven on the text screen of the app as its head starts it.
    public class JobsE2toE10Tests
    {
        // Each test starts as a new process would: the app's statics of an earlier test are dropped.
        public JobsE2toE10Tests() => NewProcess();

        [Fact]
        public void OnboardingSlidesLeadToSignInOnceAndOnlyTheChatSlideAfterAnUpdate()
        {
            var appData = NewAppData("e2");
            var screen = Program.Start(appData);
            // The first slide is on screen before any Next, so counting starts at one; four slides
            // means three taps of Next.
            int slides = 1;
            while (!screen.Text.Contains("Get Started"))
            {
                screen.Do("tap Next");
                slides++;
            }
            Assert.Equal(4, slides);
            // Get Started ends the onboarding on the sign-in page, which offers to skip.
            Assert.Contains("SignInPage", screen.Do("tap Get Started"));
            Assert.Contains("Skip for now", screen.Text);
            Program.Quit(screen);

            // A later start on the same data goes straight to sign-in, so the onboarding is shown
            // once; appData is moved on so the third start follows this one.
            screen = Program.Start(appData = Later(appData));
            Assert.Contains("SignInPage", screen.Text);
            // a signed-in user of a version before the chat slide
            Host.OnUi(() => Application.Current.Properties.Remove(Constants.AppOnBoardingChatSeen));
            // Signing up through the authenticator itself leaves the user signed in for the next
            // start without going through the screen.
            DependencyService.Get<IFirebaseAuthenticator>().SignUp("update@example.org", "secret1").Wait();
            Program.Quit(screen);

            // Signed in but without the chat slide seen, the next start shows the onboarding
            // again, and a single Next leads to the MasterDetailPage of the tabs.
            screen = Program.Start(Later(appData));
            Assert.Contains("OnboardingPage", screen.Text);
            Assert.Contains("MasterDetailPage", screen.Do("tap Next"));
            Program.Quit(screen);
        }

        [Fact]
        public void SignUpRefusesMissingFieldsUnequalPasswordsUnder21AndNoTermsThenCreatesTheAccount()
        {
            var screen = AtSignIn(NewAppData("e3"));
            screen.Do("tap Sign Up");
            // With every field empty the first refusal is Missing Fields.
            Assert.Contains("Missing Fields", screen.Do("tap Sign Up"));
            screen.Do("answer Ok");
            // The address is typed with capitals; logging in below with it in lower case must give
            // the same user.
            screen.Do("type Email Address New@Example.org");
            screen.Do("type Password secret1");
            screen.Do("type Re-enter Password secret2");
            Assert.Contains("Passwords do not match", screen.Do("tap Sign Up"));
            screen.Do("answer Ok");
            screen.Do("type Re-enter Password secret1");
            Assert.Contains("Are you 21 or older?", screen.Do("tap Sign Up"));
            Assert.DoesNotContain("[alert]", screen.Do("answer No"));
            screen.Do("tap Sign Up");
            // Yes to the age question, with the terms check box still empty, gives the terms
            // alert.
            Assert.Contains("You must agree to the Terms of Use", screen.Do("answer Yes"));
            screen.Do("answer Ok");
            // The two links open in the browser, seen only as a "[browser]" line printed while
            // tapping.
            Assert.Contains("[browser] " + Constants.TermsURL, Printed(_ => screen.Do("tap Terms of Use")));
            Assert.Contains("[browser] " + Constants.PrivacyPolicyURL, Printed(_ => screen.Do("tap Privacy Policy")));
            // Number finds the target of the first unchecked check box, here the terms agreement.
            screen.Do("tap " + Number(screen.Text, @"CheckBox \[ \]"));
            screen.Do("tap Sign Up");
            // With everything given, Yes signs up and opens the tabs.
            Assert.Contains("Tab \"Home\"", screen.Do("answer Yes"));
            // LoginWithEmailAndPassword returns a uid, which must equal that of the account just
            // created and signed in.
            Assert.Equal(DependencyService.Get<IFirebaseAuthenticator>().GetUID(),
                DependencyService.Get<IFirebaseAuthenticator>().LoginWithEmailAndPassword("new@example.org", "secret1").Result);
            Program.Quit(screen);
        }

        [Fact]
        public void LogInRefusesAWrongPasswordSendsAResetAndLogsInAndOutFromTheMenu()
        {
            // The account is made and signed out through the authenticator, so the screen is on
            // the tabs signed out with an existing user to log in.
            var screen = Skipped(NewAppData("e4"));
            var authenticator = DependencyService.Get<IFirebaseAuthenticator>();
            authenticator.SignUp("ann@example.org", "secret1").Wait();
            authenticator.Logout();

            screen.Do("tap Menu");
            Assert.Contains("SignInPage", screen.Do("tap Log In"));
            screen.Do("tap Log In");
            screen.Do("type Email ann@example.org");
            screen.Do("type Password wrong");
            // A wrong password is refused with an alert.
            Assert.Contains("Authentication Failed", screen.Do("tap Log In"));
            screen.Do("answer Ok");
            screen.Do("tap Forgot Password");
            screen.Do("type Email Address nobody@example.org");
            // A reset to an unknown address is refused; the known one is sent, and Ok returns to
            // LogInPage.
            Assert.Contains("Email Link Not Sent", screen.Do("tap Send"));
            screen.Do("answer Ok");
            screen.Do("type Email Address ann@example.org");
            Assert.Contains("Email has been sent!", screen.Do("tap Send"));
            Assert.Contains("LogInPage", screen.Do("answer Ok"));
            screen.Do("type Password secret1");
            Assert.Contains("Tab \"Home\"", screen.Do("tap Log In"));
            screen.Do("tap Menu");
            // Logging out from the menu returns to SignInPage, and the authenticator then reports
            // no user.
            Assert.Contains("SignInPage", screen.Do("tap Log Out"));
            Assert.False(authenticator.IsSignIn());
            Program.Quit(screen);
        }

        [Fact]
        public void GoogleAndAppleSignInAndARevokedAppleCredentialAtStartLeadsToLogIn()
        {
            var appData = NewAppData("e5");
            var screen = AtSignIn(appData);
            screen.Do("tap Log In");
            // Gmail sign-in needs no typed input here and opens the tabs at once.
            Assert.Contains("Tab \"Home\"", screen.Do("tap Log In Using Gmail"));
            screen.Do("tap Menu");
            screen.Do("tap Log Out");
            screen.Do("tap Log In");

            // the Apple button is shown on iOS only; the test presses it
            Host.OnUi(() => All((Page)((NavigationPage)screen.App.MainPage).CurrentPage).OfType<Button>().First(b => b.Text == "Log In With Apple").SendClicked());
            // The button prompts for an address, printed with "[prompt]"; answering it signs in
            // and opens the assistant page.
            Assert.Contains("[prompt] Sign in with Apple", screen.Do("wait 100"));
            Assert.Contains("ElvoTorAssistantPage", screen.Do("answer apple@example.org"));
            // The Apple user id is kept in SecureStorage under App.AppleUserIdKey, and the revoke
            // below is made for it.
            var appleUserId = SecureStorage.GetAsync(App.AppleUserIdKey).Result;
            Assert.False(string.IsNullOrEmpty(appleUserId));
            Program.Quit(screen);

            // Once the credential is revoked, the next start lands on LogInPage and the stored id
            // is removed, so GetAsync gives null.
            AppleSignInService.Revoke(appleUserId);
            screen = Program.Start(Later(appData));
            Assert.Contains("LogInPage", screen.Text);
            Assert.Null(SecureStorage.GetAsync(App.AppleUserIdKey).Result);
            Assert.Contains("ForgotPasswordPage", screen.Do("tap Forgot Password"));
            Program.Quit(screen);
        }

        [Fact]
        public void DashboardShowsTheStrainOfTheDayKeptForTheDayAndCarouselsThatOpenDetails()
        {
            var screen = Skipped(NewAppData("e6"));
            Assert.Contains("Strain of the day", screen.Text);
            // The strain of the day is stored as JSON text, read back here to know which name the
            // dashboard should show.
            var strainOfDay = JsonConvert.DeserializeObject<StrainsModel>(StrainOfDayManager.GetStrainofDay());
            Assert.Contains($"Label \"{strainOfDay.Shortname}\"", screen.Text);
            // the carousels the dashboard computed are shown, each under its title
            Assert.NotEmpty(Constants.CurrentRecommendedStrains);
            // Each carousel title the dashboard put in Constants.CurrentRecommendedStrains is
            // waited for with Until rather than read from the current text.
            foreach (var title in Constants.CurrentRecommendedStrains.Keys)
                Assert.Contains($"\"{title}\"", Until(screen, $"\"{title}\""));

            // A strain of the day dated today is kept on refresh and its section is printed once,
            // not doubled; one dated yesterday is replaced by a new pick.
            StrainOfDayManager.SaveStrainofDay(new StrainsModel { Shortname = "Kept Strain", DateCreated = DateTime.Now });
            screen.Do("tap RefreshView");
            Assert.Contains("Kept Strain", Until(screen, "Kept Strain"));
            Assert.Single(Regex.Matches(screen.Text, "Strain of the day"));
            StrainOfDayManager.SaveStrainofDay(new StrainsModel { Shortname = "Kept Strain", DateCreated = DateTime.Now.AddDays(-1) });
            screen.Do("tap RefreshView");
            Assert.NotEqual("Kept Strain", JsonConvert.DeserializeObject<StrainsModel>(StrainOfDayManager.GetStrainofDay()).Shortname);

            // The first numbered Frame with a Label under it is a carousel card; its number is
            // tapped and its label must name the opened strain.
            var first = Regex.Match(screen.Text, @"\[(\d+)\] Frame:\n\s+Label ""([^""]+)""");
            Assert.Contains($"StrainsTemplate \"{first.Groups[2].Value}\"", screen.Do("tap " + first.Groups[1].Value));

            // the recommendations fail to load: Ok tries again, Cancel leaves the dashboard
            screen.Do("back");
            // "[" is not valid JSON, so the stored strain preferences cannot be read and the
            // refresh shows the Oops alert; Ok tries again and fails the same way, while Cancel
            // gives up and stays on the dashboard.
            Preferences.Set("StrainPreferences", "[");
            Assert.Contains("[alert] Oops!", screen.Do("tap RefreshView"));
            Assert.Contains("[alert] Oops!", screen.Do("answer Ok"));
            Assert.DoesNotContain("LoadingPage", screen.Do("answer Cancel"));
            Assert.Single(Regex.Matches(screen.Text, "Strain of the day"));
            Program.Quit(screen);
        }

        [Fact]
        public void DashboardCarouselsComeFromTheSavedStrainsPreferencesAndShowEachStrainOnce()
        {
            var screen = Skipped(NewAppData("e6b"));
            var recommended = Host.OnUi(async () =>
            {
                // Everything runs inside one Host.OnUi call, so the app's managers are used there
                // and the result is awaited there.
                var saved = await App.parseManager.GetCompleteSelectedStrainDataAsync("granddaddy purple");
                // a strain added before any preferences were stored is counted
                Assert.True(DashboardRecommendation.AddStrainProperty(new List<StrainsModel> { saved }));
                Assert.NotEqual("[]", Preferences.Get("StrainPreferences", "[]"));
                await DashboardRecommendation.CalculatePreferences(new List<StrainsModel> { saved });
                return await DashboardRecommendation.CalculateSuggestedStrains();
            }).Result;
            // CalculatePreferences stored its tallies as a JSON list of WACounterModel under
            // StrainPreferences.
            var preferences = JsonConvert.DeserializeObject<List<WACounterModel>>(Preferences.Get("StrainPreferences", null));
            Assert.True(preferences.Count >= 4);
            Assert.NotEmpty(recommended);
            // Each carousel title ends with the name of one preference, and none ends with Hybrid.
            Assert.All(recommended.Keys, title => Assert.Contains(preferences, p => title.EndsWith(p.Name)));
            Assert.DoesNotContain(recommended.Keys, title => title.EndsWith("Hybrid"));
            var names = recommended.Values.SelectMany(strains => strains).Select(s => s.name2).ToList();
            // Equal counts of names and of distinct names mean no strain is in two carousels.
            Assert.Equal(names.Distinct().Count(), names.Count);
            Program.Quit(screen);
        }

        [Fact]
        public void StrainListShowsTheRecommendedStrainsAndSearchesByName()
        {
            var screen = Skipped(NewAppData("e7"));
            var list = screen.Do("tap Strains");
            Assert.Contains("Recommended Strains", list);
            Assert.Contains("Blue Dream", list);
            // Searching matches part of the name: "purple" finds both Purple strains and not Blue
            // Dream.
            var found = screen.Do("type Search for strains purple");
            Assert.Contains("Granddaddy Purple", found);
            Assert.Contains("Purple Punch", found);
            Assert.DoesNotContain("Blue Dream", found);
            Assert.Contains("No results found", screen.Do("type Search for strains zzz"));
            screen.Do("type Search for strains purple");
            var details = screen.Do("tap Purple Punch");
            Assert.Contains("StrainsTemplate \"Purple Punch\"", details);
            Assert.Contains("Potential Effects", details);
            Program.Quit(screen);
        }

        [Fact]
        public void FiltersCountTheMatchingStrainsAndApplyListsThem()
        {
            // the Giggly filter cannot be loaded
            var screen = WithData("e8", data => ((JObject)data["effectsV2"][0]).Remove("giggly"));
            screen.Do("tap Strains");
            var handlers = AdHandlers();
            screen.Do("tap filtericon.png");
            // Counts narrow as boxes are ticked: Hybrid gives 4, Relaxed 3, Anxiety 2 and Sleepy
            // none; tapping Sleepy again unticks it and gives 2 back.
            Assert.Contains("Apply (4 Results)", screen.Do("tap Hybrid"));
            Assert.Contains("Apply (3 Results)", screen.Do("tap " + Box(screen.Text, "Relaxed")));
            Assert.Contains("Apply (2 Results)", screen.Do("tap " + Box(screen.Text, "Anxiety")));
            Assert.Contains("Apply (No Results)", screen.Do("tap " + Box(screen.Text, "Sleepy")));
            Assert.Contains("Apply (2 Results)", screen.Do("tap " + Box(screen.Text, "Sleepy")));
            // Reset clears the choice, and the button goes back to a plain Apply with no count.
            Assert.Contains("Apply\"", screen.Do("tap Reset"));
            screen.Do("tap Hybrid");
            screen.Do("tap " + Box(screen.Text, "Relaxed"));
            screen.Do("tap " + Box(screen.Text, "Anxiety"));
            // Apply opens the list of the two matches, Blue Dream and OG Kush.
            var list = screen.Do("tap Apply (2 Results)");
            Assert.Contains("StrainListPage", list);
            Assert.Contains("Blue Dream", list);
            Assert.Contains("OG Kush", list);
            Assert.DoesNotContain("Girl Scout Cookies", list);

            screen.Do("tap filtericon.png");
            // Giggly's box, whose data was removed, must print no error when tapped, even after a
            // second's wait.
            Assert.DoesNotContain("[error]", Printed(_ => { screen.Do("tap " + Box(screen.Text, "Giggly")); screen.Do("wait 1000"); }));
            screen.Do("tap Reset");
            // With nothing chosen Apply lists every strain, Northern Lights among them.
            Assert.Contains("Northern Lights", screen.Do("tap Apply"));
            screen.Do("tap filtericon.png");
            screen.Do("back");
            // Opening the filters and going back must leave the same ad handlers as before.
            Assert.Equal(handlers, AdHandlers());
            Program.Quit(screen);
        }

        [Fact]
        public void AllStrainsAreGroupedFromAToZLoadMoreByHundredsAndOpenOne()
        {
            // 141 strains are added: 140 named Zeta 000 to Zeta 139, and one with an empty name.
            var screen = WithData("e9", data => ((JArray)data["straindatabaseV5LEAN"]).Add(
                Enumerable.Range(0, 140).Select(i => new JObject { ["name"] = $"Zeta {i:000}", ["name2"] = $"zeta {i:000}", ["image"] = "", ["strain"] = "Hybrid" })
                    .Append(new JObject { ["name"] = "", ["name2"] = "unnamed", ["image"] = "", ["strain"] = "Hybrid" })));
            screen.Do("tap Strains");
            var all = screen.Do("tap azicon.png");
            Assert.Contains("ViewAllStrainsPage", all);
            // its height was not set before the page was laid out
            Assert.NotEqual(0, Host.OnUi(() => Top(screen).FindByName<Syncfusion.ListView.XForms.SfListView>("listView").HeightRequest));
            Assert.Contains("    Label \"B\"\n", all);
            Assert.Contains("    Label \"Z\"\n", all);
            // The list shows a first page of 100 cells; Load More brings it to 151, all the
            // strains the edited data gives.
            Assert.Equal(100, Regex.Matches(all, @"\] ViewCell:").Count);
            screen.Do("tap Load More Items");
            Assert.Equal(151, Regex.Matches(screen.Do("wait 1500"), @"\] ViewCell:").Count);
            // Tapping a strain in the list opens its details, whose description is awaited.
            Assert.Contains("Granddaddy Purple brings calm", screen.Do("tap Granddaddy Purple"));
            Program.Quit(screen);
        }

        [Fact]
        public void StrainDetailsShowTheSectionsItHasPreviewTheImageAndShare()
        {
            var screen = WithData("e10", data =>
            {
                // The copy of the first full strain gets a new name and id, and its conditions,
                // symptoms and flavors are emptied, so those sections must not be shown.
                var full = (JObject)data["straindatabaseV5"][0].DeepClone();
                full["name"] = "Afghan Kush";
                full["name2"] = "afghan kush";
                full["objectId"] = "afghan";
                full["conditions"] = full["symptoms"] = full["flavors"] = "";
                ((JArray)data["straindatabaseV5"]).Add(full);
                ((JArray)data["straindatabaseV5LEAN"]).Add(new JObject { ["name"] = "Afghan Kush", ["name2"] = "afghan kush", ["image"] = "", ["strain"] = "Indica" });
            });
            screen.Do("tap Strains");
            screen.Do("type Search for strains afghan");
            var details = screen.Do("tap Afghan Kush");
            Assert.Contains("StrainsTemplate \"Afghan Kush\"", details);
            Assert.Contains("Potential Effects", details);
            Assert.Contains("Strain Details", details);
            Assert.DoesNotContain("Conditions", details);
            Assert.DoesNotContain("Symptoms", details);
            Assert.DoesNotContain("Flavors", details);

            // The first StackLayout target on the details page opens the image preview; the first
            // one on the preview closes it again.
            Assert.Contains("ImagePreviewPopupPage", screen.Do("tap " + Number(details, "StackLayout:")));
            Assert.Contains("StrainsTemplate", screen.Do("tap " + Number(screen.Text, "StackLayout:")));
            // Sharing is seen as a "[share]" line with the strain's name and the store link.
            Assert.Contains("[share] Check out the strain Afghan Kush on ElvoTor! " + Constants.AppStoreLink, Printed(_ => screen.Do("tap shareicon2.png")));
            Program.Quit(screen);
        }

        // The tabs, reached with "Skip for now" on the sign-in page.
        static Screen Skipped(string appData)
        {
            var screen = AtSignIn(appData);
            SkipSignIn(screen);
            // until the dashboard has loaded its carousels
            Assert.True(Until(screen, "] Frame:").Contains("] Frame:"), screen.Text);
            return screen;
        }

        // The tabs on the sample data of the Parse stand-in changed by change, as a data file named by PARSE_DATA.
        static Screen WithData(string job, Action<JObject> change)
        {
            var appData = NewAppData(job);
            Directory.CreateDirectory(appData);
            // The sample data is read from parse-data.json next to the Parse.ParseClient assembly;
            // each test edits its own copy, and the file beside the assembly is not changed.
            var data = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Parse.ParseClient).Assembly.Location), "parse-data.json")));
            change(data);
            var file = Path.Combine(appData, "parse-data.json");
            File.WriteAllText(file, data.ToString());
            // PARSE_DATA is set only while Skipped starts the app, and cleared in finally so later
            // tests start without it.
            Environment.SetEnvironmentVariable("PARSE_DATA", file);
            try
            {
                return Skipped(appData);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PARSE_DATA", null);
            }
        }

        // The page on top of the current tab.
        static Page Top(Screen screen) => ((NavigationPage)((TabbedPage)((Xamarin.Forms.MasterDetailPage)screen.App.MainPage).Detail).CurrentPage).CurrentPage;

        // The number of the first target printed as what.
        static string Number(string text, string what) => Regex.Match(text, @"\[(\d+)\] " + what).Groups[1].Value;

        // The number of the check box of a filter.
        static string Box(string text, string label) => Regex.Match(text, @"\[(\d+)\] CheckBox \[.\]\n\s+Label """ + Regex.Escape(label) + @"""").Groups[1].Value;

        /// <summary>
        /// Depth first, each element before its logical children, starting with the given one.
        /// </summary>
        static IEnumerable<Element> All(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(All));
    }
}
