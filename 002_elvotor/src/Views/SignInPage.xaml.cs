using System;
using elvotor.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignInPage : ContentPage
    {
        public SignInPage()
        {
            InitializeComponent();
            SkipForNowLabel.IsVisible = Application.Current.Properties.ContainsKey(Constants.AppSingUpFirstRun);
            NavigationPage.SetHasNavigationBar(this, false);
        }

        async void Login_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new LogInPage());
        }


        async void SignUp_Clicked(object sender, EventArgs e)
        {

            await Navigation.PushAsync(new SignUpPage());
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            bool answer = await DisplayAlert(AppResources.AreYouSureText, AppResources.DontLetYourDataInTheDeviceText, AppResources.YesText, AppResources.NoText);
            if(answer)
            {
                await DisplayAlert(null, AppResources.SignUpAnytimeText, AppResources.OkText);
                App.Current.MainPage = new MasterDetailPage
                {
                    Detail = new NavigationTabbedPage()
                };
            }
        }
    }
}
