using System;
using System.IO;
using System.Linq;
using System.Reflection;
using elvotor;
using elvotor.Linux;
using FormsHost;

namespace Elvotor.Tests
{
    // How the tests start the app: each start as a new process would, on a folder of its own, and past the first pages.
    static class Launch
    {
        internal static string NewAppData(string job) => Path.Combine(Path.GetTempPath(), $"elvotor-{job}-" + Guid.NewGuid().ToString("N"));

        // A later launch in a new process: the app data of the earlier one in a folder of its own (versions are tracked once per launch and folder).
        internal static string Later(string appData)
        {
            var later = appData + "-later";
            Directory.CreateDirectory(later);
            foreach (var file in Directory.GetFiles(appData))
            {
                File.Copy(file, Path.Combine(later, Path.GetFileName(file)), true);
            }
            NewProcess();
            return later;
        }

        // Goes through the onboarding slides, if shown, to the sign-in page.
        internal static Screen PastOnboarding(Screen screen)
        {
            for (int slide = 0; slide < 4 && screen.Text.Contains("OnboardingPage"); slide++)
            {
                screen.Do(screen.Text.Contains("Get Started") ? "tap Get Started" : "tap Next");
            }
            return screen;
        }

        // A first start with the onboarding gone through: the sign-in page.
        internal static Screen AtSignIn(string appData) => PastOnboarding(Program.Start(appData));

        // "Skip for now" on the sign-in page, confirmed, to the tabs.
        internal static void SkipSignIn(Screen screen)
        {
            screen.Do("tap Skip for now");
            screen.Do("answer Yes");
            screen.Do("answer Ok");
        }

        // The screen settles when the UI thread is idle; the dashboard, the lists and work waiting on the databases or the
        // network may take longer: the screen once done, or after a while.
        internal static string Until(Screen screen, Func<bool> done)
        {
            for (int i = 0; i < 50 && !done(); i++)
            {
                screen.Do("wait 100");
            }
            return screen.Text;
        }

        internal static string Until(Screen screen, string expected) => Until(screen, () => screen.Text.Contains(expected));

        // What act made the app print, which act can watch as it goes.
        internal static string Printed(Action<StringWriter> act)
        {
            var output = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                act(printed);
            }
            finally
            {
                Console.SetOut(output);
            }
            return printed.ToString();
        }

        // The handlers on the rewarded-video events of the ad stand-in, which the pages subscribe while shown.
        internal static int AdHandlers() => new[] { "OnRewarded", "OnRewardedVideoAdClosed" }.Sum(name =>
            ((Delegate)MarcTron.Plugin.CrossMTAdmob.Current.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(MarcTron.Plugin.CrossMTAdmob.Current))?.GetInvocationList().Length ?? 0);

        // What a new process starts with: the app's databases not yet opened, its keys not yet suffixed with the version, no prompt shown.
        internal static void NewProcess()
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
