using System;
using System.Threading.Tasks;
using elvotor.Enum;
using elvotor.Interface;
using elvotor.Linux;
using Xamarin.Forms;
using Xunit;
using static Elvotor.Tests.Launch;

namespace Elvotor.Tests
{
    // E1: App chooses onboarding (first launch of a version), the sign-in page, or the flyout with tabs (signed in).
    public class StartTests
    {
        // Each test starts as a new process would: the app's statics of an earlier test are dropped.
        public StartTests() => NewProcess();

        [Fact]
        public async Task StartShowsOnboardingThenSignInThenTabsWhenSignedIn()
        {
            var appData = NewAppData("start");

            var screen = Program.Start(appData);
            Assert.Contains("OnboardingPage", screen.Text);
            Assert.Contains("SignInPage", PastOnboarding(screen).Text);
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
    }
}
