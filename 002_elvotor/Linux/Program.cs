/*
 * The app's start on this machine: does what a phone's head does — initialises the platform,
 * registers the platform services the app fetches, points the assistant link at its setting,
 * creates App and runs its lifecycle, and shows it on the text screen.
 */
using System;
using FormsHost;
using Xamarin.Forms;
using elvotor.AppConstants;

namespace elvotor.Linux
{
    public static class Program
    {
        // the path the chat posts to (Services/ChatService.cs, FirebaseConstants.StrainRecommendationLink)
        const string AssistantPath = "StrainRecommendationQuery";

        static void Main()
        {
            var screen = Start();
            screen.Run(Console.In, Console.Out);
            Quit(screen);
        }

        // Settings: APP_DATA (app-data folder), APP_VERSION, ASSISTANT_URL.
        public static Screen Start(string appData = null)
        {
            Host.Init(appData);

            DependencyService.RegisterSingleton<IFileHelper>(new FileHelper());
            DependencyService.RegisterSingleton<IAppVersionAndBuild>(new AppVersionAndBuild());
            DependencyService.RegisterSingleton<Interface.IFirebaseAuthenticator>(new FirebaseAuthenticator());
            DependencyService.RegisterSingleton<Services.IAppleSignInService>(new AppleSignInService());
            DependencyService.RegisterSingleton<IAppRating>(new AppRating());
            DependencyService.RegisterSingleton<Interfaces.IAnalyticsService>(new AnalyticsService());
            DependencyService.RegisterSingleton<IMessage>(new Message());

            var assistantUrl = Environment.GetEnvironmentVariable("ASSISTANT_URL");
            if (string.IsNullOrEmpty(assistantUrl))
            {
                assistantUrl = "http://127.0.0.1:7071/";
            }
            FirebaseConstants.StrainRecommendationLink = assistantUrl.TrimEnd('/') + "/" + AssistantPath;

            return Screen.Show(() =>
            {
                var app = new App();
                app.SendStart();
                return app;
            });
        }

        // The app goes to sleep when the program quits (Application.Properties are saved then).
        public static void Quit(Screen screen)
        {
            Host.OnUi(() => screen.App.SendSleep());
        }
    }
}
