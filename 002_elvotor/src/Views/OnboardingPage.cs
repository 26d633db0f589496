/*
 * Shows an onboarding carousel whose slides depend on two flags in Application.Current.Properties,
 * and steps through them with a single button. The constructor sizes the carousel from the
 * display, adds one slide when the screen-seen flag exists but the chat-seen flag does not, and
 * four slides otherwise. Each button press moves one slide forward and relabels the button when
 * the last slide is reached. The press after that records the flags and replaces the app's main
 * page.
 */
using Syncfusion.SfCarousel.XForms;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace elvotor.Views
{
    public partial class OnboardingPage : ContentPage, INotifyPropertyChanged
    {
        private bool SignInChecked { get; set; }

        /// <summary>
        /// Raises a change notification only when the value actually changes; the button clears it
        /// on the first press.
        /// </summary>
        public bool FirstScreen
        {
            get { return _firstScreen; }
            set
            {
                if (_firstScreen != value)
                {
                    _firstScreen = value;
                    OnPropertyChanged(nameof(FirstScreen));
                }
            }
        }

        ObservableCollection<Model.CarouselModel> imageCollection = new ObservableCollection<Model.CarouselModel>() { };
        public ObservableCollection<Model.CarouselModel> ImageCollection
        {
            get { return imageCollection; }
            set { imageCollection = value; }
        }

        /// <summary>
        /// Unlike FirstScreen, this raises a notification on every assignment, even when the value
        /// is unchanged.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                _position = value;
                OnPropertyChanged(nameof(Position));
            }
        }

        bool _firstScreen;
        int _position;

        public OnboardingPage()
        {
            InitializeComponent();
            FirstScreen = true;
            NavigationPage.SetHasNavigationBar(this, false);
            // Dividing pixels by density gives device-independent units, and dividing by 1.5 then
            // takes two thirds of that. For example, a width of 1080 px at density 3 gives 360,
            // then 240.
            carousel.ItemWidth = (int)(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 1.5);
            carousel.WidthRequest = (int)(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 1.5);
            carousel.ItemHeight = (int)(DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density / 1.5);
            carousel.HeightRequest = (int)(DeviceDisplay.MainDisplayInfo.Height / DeviceDisplay.MainDisplayInfo.Density / 1.5);
            // These offsets use raw pixel width without dividing by density, so 1080 px gives 360.
            carousel.SelectedItemOffset = (int)(DeviceDisplay.MainDisplayInfo.Width / 3);
            carousel.Offset = (int)(DeviceDisplay.MainDisplayInfo.Width / 3);
            // This is the case where the screen-seen flag exists but the chat-seen flag does not;
            // only the chat slide is shown.
            if (!Application.Current.Properties.ContainsKey(Constants.AppOnBoardingChatSeen) && Application.Current.Properties.ContainsKey(Constants.AppOnBoardingScreenSeen))
            {
                ImageCollection.Add(new Model.CarouselModel("chat3_icon.png", elvotor.Resources.AppResources.OnboardingFirstText));
            }
            else
            {
                ImageCollection.Add(new Model.CarouselModel("chat3_icon.png", elvotor.Resources.AppResources.OnboardingFirstText));
                ImageCollection.Add(new Model.CarouselModel("search_icon.gif", elvotor.Resources.AppResources.OnboardingFourthText));
                ImageCollection.Add(new Model.CarouselModel("save_icon.gif", elvotor.Resources.AppResources.OnboardingThirdText));
                ImageCollection.Add(new Model.CarouselModel("medical_icon.gif", elvotor.Resources.AppResources.OnboardingSecondText));
            }

            // XAML bindings resolve against this page's own properties.
            BindingContext = this;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            if (FirstScreen)
            {
                FirstScreen = false;
            }
            // With four slides, indices 0 and 1 just advance, index 2 advances and relabels the
            // button, and index 3 finishes. With one slide, Count - 2 is -1, so the first press
            // goes straight to the finishing branch.
            if (carousel.SelectedIndex < imageCollection.Count - 2)
            {
                carousel.SelectedIndex++;
            }
            else if (carousel.SelectedIndex == imageCollection.Count - 2)
            {
                carousel.SelectedIndex++;
                nextbutton.Text = elvotor.Resources.AppResources.GetStartedText;
            }
            else
            {
                // This repeats the constructor's test. The single-slide run sets only the chat
                // flag and opens the tabbed page, while the full run sets both flags and opens
                // sign-in.
                if (!Application.Current.Properties.ContainsKey(Constants.AppOnBoardingChatSeen) && Application.Current.Properties.ContainsKey(Constants.AppOnBoardingScreenSeen))
                {
                    Application.Current.Properties[Constants.AppOnBoardingChatSeen] = true;
                    Application.Current.MainPage = new MasterDetailPage()
                    {
                        Detail = new NavigationTabbedPage()
                    };
                }
                else
                {
                    Application.Current.Properties[Constants.AppOnBoardingScreenSeen] = true;
                    Application.Current.Properties[Constants.AppOnBoardingChatSeen] = true;
                    Application.Current.MainPage = new NavigationPage(new SignInPage());
                }
            }
        }
    }
}
