/*
 * The default app connector: what the coordinator drives to show the player's own pages (connect,
 * status, settings, error, empty) and the previewed pages as the application's main page, to apply
 * App.xaml resources, and to show alerts and notifications. The settings and user-requested status
 * pages replace the main page and go back to the page they replaced.
 */
using System;
using System.Threading.Tasks;
using UXDivers.Gorilla;
using Xamarin.Forms;

namespace DefaultAppConnector
{
    public class AppConnector : IAppConnector
    {
        readonly Application _application;
        readonly string _applicationTitle;
        readonly string _version;
        readonly Color? _navigationBarColor;

        Page _connectionPage;
        Page _shownPage;

        public event EventHandler MainPageChanged;

        public AppConnector(Application application, string applicationTitle, string version, Color? navigationBarColor)
        {
            _application = application;
            _applicationTitle = applicationTitle;
            _version = version;
            _navigationBarColor = navigationBarColor;
        }

        void SetMainPage(Page page)
        {
            _application.MainPage = page;
            MainPageChanged?.Invoke(this, EventArgs.Empty);
        }

        ImageSource ResolveImage(Images image)
        {
            return ImageHelper.GetImageSource(image);
        }

        public void PresentConnectionPage()
        {
            var page = new ConnectPage();
            page.BindingContext = new ConnectPageViewModel(PresentSettingsPage, ResolveImage, _applicationTitle, _version, _navigationBarColor);
            _connectionPage = new NavigationPage(page);
            _shownPage = null;
            SetMainPage(_connectionPage);
        }

        public void PresentStatusPage(bool userRequested)
        {
            var previous = _application.MainPage;
            var page = new StatusPage();
            Action back = () =>
            {
                if (!userRequested || previous == null)
                    return;
                if (previous == _shownPage && Coordinator.Instance.CanShowCurrentPage)
                    Coordinator.Instance.ShowCurrentPage();
                else
                    SetMainPage(previous);
            };
            page.BindingContext = new StatusPageViewModel(page, back, ResolveImage, _applicationTitle, _version, _navigationBarColor);
            SetMainPage(new NavigationPage(page));
        }

        public void PresentSettingsPage()
        {
            var previous = _application.MainPage;
            NavigationPage navigation = null;
            var page = new SettingsPage(() => SetMainPage(previous), () => navigation.PushAsync(CreateLogViewerPage()), ResolveImage, _applicationTitle, _version, _navigationBarColor);
            navigation = new NavigationPage(page);
            SetMainPage(navigation);
        }

        Page CreateLogViewerPage()
        {
            var page = new LogViewerPage();
            page.BindingContext = new LogViewPageViewModel(page, ResolveImage, _applicationTitle, _version, _navigationBarColor);
            return page;
        }

        public void PresentErrorPage(string message, Exception exception)
        {
            var page = new ErrorPage();
            page.BindingContext = new ErrorPageViewModel(message, exception, ResolveImage, _applicationTitle, _version, _navigationBarColor);
            SetMainPage(new NavigationPage(page));
        }

        public void PresentErrorPage(Exception exception)
        {
            PresentErrorPage(null, exception);
        }

        public void PresentEmptyPage()
        {
            _shownPage = null;
            SetMainPage(new ContentPage());
        }

        public void Show(Page page, Action<Exception> onCompleted)
        {
            DeviceExtensions.InvokeOnMainThread(() =>
            {
                Exception error = null;
                try
                {
                    _shownPage = page;
                    SetMainPage(page);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                onCompleted?.Invoke(error);
            });
        }

        public void SetAppXaml(ResourceDictionary rd)
        {
            DeviceExtensions.InvokeOnMainThreadWaitting(() => _application.Resources = rd ?? new ResourceDictionary());
        }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return Device.InvokeOnMainThreadAsync(() => _application.MainPage.DisplayAlert(title, message, cancel));
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            return Device.InvokeOnMainThreadAsync(() => _application.MainPage.DisplayAlert(title, message, accept, cancel));
        }

        /// <summary>
        /// Shows the notifications one after another as alerts; choosing "Details" on one selects it
        /// and ends the run, dismissing all of them ends it as a manual dismissal.
        /// </summary>
        public async Task<NotificationResult> DisplayNotifications(NotificationInfo[] notifications)
        {
            if (notifications == null || notifications.Length == 0)
                return new NotificationResult(DismissMode.Cancelled, null);
            foreach (var notification in notifications)
            {
                if (await DisplayAlert(notification.Title, notification.Message, "Details", "Dismiss"))
                    return new NotificationResult(DismissMode.Manual, notification);
            }
            return new NotificationResult(DismissMode.Manual, null);
        }

        public bool IsConnectionPageDisplayed()
        {
            return _connectionPage != null && _application.MainPage == _connectionPage;
        }

        public Page GetCurrentPage()
        {
            return _shownPage;
        }
    }
}
