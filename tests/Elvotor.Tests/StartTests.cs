using System;
using System.IO;
using System.Threading.Tasks;
using elvotor.Enum;
using elvotor.Interface;
using elvotor.Linux;
using Xamarin.Forms;
using Xunit;

namespace Elvotor.Tests
{
    // E1: App chooses onboarding (first launch of a version), the sign-in page, or the flyout with tabs (signed in).
    public class StartTests
    {
        // Each test starts as a new process would: the app's statics of an earlier test are dropped.
        public StartTests() => JobsE11toE21Tests.NewProcess();

        [Fact]
        public async Task StartShowsOnboardingThenSignInThenTabsWhenSignedIn()
        {
            var appData = Path.Combine(Path.GetTempPath(), "elvotor-start-" + Guid.NewGuid().ToString("N"));

            var screen = Program.Start(appData);
            Assert.Contains("OnboardingPage", screen.Text);
            for (int slide = 0; slide < 4 && screen.Text.Contains("OnboardingPage"); slide++)
            {
                screen.Do(screen.Text.Contains("Get Started") ? "tap Get Started" : "tap Next");
            }
            Assert.Contains("SignInPage", screen.Text);
            Program.Quit(screen);

            screen = Program.Start(appData = Later(appData));
            Assert.Contains("SignInPage", screen.Text);
            Assert.Equal(SignInResult.Success, await DependencyService.Get<IFirebaseAuthenticator>().SignUp("first@example.org", "secret1"));
            Program.Quit(screen);

            screen = Program.Start(Later(appData));
            Assert.Contains("DashboardPage", screen.Text);
            foreach (var tab in new[] { "Home", "Strains", "My Strains", "My Notes", "Health" })
            {
                Assert.Contains($"Tab \"{tab}\"", screen.Text);
            }
            Program.Quit(screen);
        }

        // A later launch in this process: the app data the earlier start left, in a folder of its own,
        // since the platform tracks versions once per launch and folder.
        static string Later(string appData)
        {
            var later = appData + "-later";
            Directory.CreateDirectory(later);
            foreach (var file in Directory.GetFiles(appData))
            {
                File.Copy(file, Path.Combine(later, Path.GetFileName(file)), true);
            }
            return later;
        }
    }
}
