using System;
using System.IO;
using elvotor.Interface;
using elvotor.Linux;
using FormsHost;
using Xamarin.Forms;
using Xunit;

namespace Elvotor.Tests
{
    // E1: App chooses onboarding (first launch of a version), the sign-in page, or the flyout with tabs (signed in).
    public class StartTests
    {
        [Fact]
        public void StartShowsOnboardingThenSignInThenTabsWhenSignedIn()
        {
            var appData = Path.Combine(Path.GetTempPath(), "elvotor-start-" + Guid.NewGuid().ToString("N"));

            var screen = Program.Start(appData);
            Assert.Contains("OnboardingPage", screen.Text);
            while (screen.Text.Contains("OnboardingPage"))
            {
                screen.Do(screen.Text.Contains("Get Started") ? "tap Get Started" : "tap Next");
            }
            Assert.Contains("SignInPage", screen.Text);
            Program.Quit(screen);

            screen = Program.Start(appData);
            Assert.Contains("SignInPage", screen.Text);
            Assert.False(string.IsNullOrEmpty(Host.OnUi(() => DependencyService.Get<IFirebaseAuthenticator>().SignUp("first@example.org", "secret1")).Result));
            Program.Quit(screen);

            screen = Program.Start(appData);
            Assert.Contains("DashboardPage", screen.Text);
            foreach (var tab in new[] { "Home", "Strains", "My Strains", "My Notes", "Health" })
            {
                Assert.Contains(tab, screen.Text);
            }
            Program.Quit(screen);
        }
    }
}
