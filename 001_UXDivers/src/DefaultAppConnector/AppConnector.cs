/*
 * The default app connector: what the coordinator drives to show the player's own pages (connect,
 * status, settings, error, empty) and the previewed pages as the application's main page, to apply
 * App.xaml resources, and to show alerts and notifications. The settings and user-requested status
 * pages replace the main page and go back to the page (and player status) they replaced. Each main
 * page gets a "Menu" toolbar item listing the ActionManager's menu options.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using UXDivers.Gorilla;
using Xamarin.Forms;

namespace DefaultAppConnector
{
    /// <summary>
    /// Keeps no page stack of its own: each Present method builds a fresh page and makes it the
    /// Application's MainPage through SetMainPage. The three page fields only record which main
    /// page was which, so BackTo, IsConnectionPageDisplayed and GetCurrentPage can tell them apart.
    /// </summary>
    public class AppConnector : IAppConnector
    {
        readonly Application _application;
        readonly string _applicationTitle;
        readonly string _version;
        readonly Color? _navigationBarColor;

        const string MenuText = "Menu";

        /// <summary>
        /// The NavigationPage around the latest connection page, compared by reference in BackTo
        /// and IsConnectionPageDisplayed; it stays set after another page replaces it.
        /// </summary>
        Page _connectionPage;
        /// <summary>
        /// The last previewed page given to Show. Presenting the connection or empty page clears
        /// it, so GetCurrentPage then returns null. It is kept while a status, settings or error
        /// page is on top.
        /// </summary>
        Page _shownPage;
        Page _errorPage;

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
            // The check keeps a page that becomes the main page again, through BackTo or a
            // repeated Show, from collecting a second Menu item.
            if (!page.ToolbarItems.Any(i => i.Text == MenuText))
                page.ToolbarItems.Add(new ToolbarItem { Text = MenuText, Command = new Command(() => ShowMenu().Forget()) });
            _application.MainPage = page;
            // Raised after MainPage is assigned, so handlers read the new page.
            MainPageChanged?.Invoke(this, EventArgs.Empty);
        }

        async Task ShowMenu()
        {
            // A copy taken when the menu opens; an option added while the sheet is showing is not
            // listed.
            var options = ActionManager.MenuOptions;
            var choice = await _application.MainPage.DisplayActionSheet(MenuText, "Cancel", null, options.Select(o => o.Name).ToArray());
            // Cancel gives a choice that matches no option name, so nothing runs. If two
            // categories hold options with the same name, the first one listed runs. The action
            // always gets null.
            options.FirstOrDefault(o => o.Name == choice)?.Action(null);
        }

        /// <summary>
        /// Returns to the page shown before, with the player status it had.
        /// </summary>
        Action BackTo(Page previous)
        {
            // previous is captured when the settings or status page is built, so going back
            // restores that exact page object instead of building a new one.
            return () =>
            {
                SetMainPage(previous);
                // The status is chosen by reference: only the current _connectionPage or
                // _errorPage instance maps to its own status, and any other page, such as a
                // previewed one, counts as Page.
                if (previous == _connectionPage)
                    Coordinator.Instance.PlayerStatus = PlayerVisualStatus.ConnectionPage;
                else if (previous == _errorPage)
                    Coordinator.Instance.PlayerStatus = PlayerVisualStatus.ErrorPage;
                else
                    Coordinator.Instance.PlayerStatus = PlayerVisualStatus.Page;
            };
        }

        public void PresentConnectionPage()
        {
            var page = new ConnectPage();
            // The settings callback lets the connection page open the settings page, whose BackTo
            // then returns to this page.
            page.BindingContext = new ConnectPageViewModel(PresentSettingsPage, null, _applicationTitle, _version, _navigationBarColor);
            _connectionPage = new NavigationPage(page);
            // Cleared so GetCurrentPage reports no previewed page while the connection page is up.
            _shownPage = null;
            SetMainPage(_connectionPage);
        }

        public void PresentStatusPage(bool userRequested)
        {
            var page = new StatusPage();
            // Only a status page the user asked for gets a way back. One shown by the player has
            // no back action and stays until another page is presented.
            page.BindingContext = new StatusPageViewModel(page, userRequested ? BackTo(_application.MainPage) : null, null, _applicationTitle, _version, _navigationBarColor);
            SetMainPage(new NavigationPage(page));
        }

        public void PresentSettingsPage()
        {
            NavigationPage navigation = null;
            // The log viewer callback reads navigation when it runs, after the next line has
            // assigned it, so the log viewer is pushed onto this settings page's NavigationPage.
            var page = new SettingsPage(BackTo(_application.MainPage), () => navigation.PushAsync(CreateLogViewerPage()), null, _applicationTitle, _version, _navigationBarColor);
            navigation = new NavigationPage(page);
            SetMainPage(navigation);
        }

        Page CreateLogViewerPage()
        {
            var page = new LogViewerPage();
            page.BindingContext = new LogViewPageViewModel(page, null, _applicationTitle, _version, _navigationBarColor);
            return page;
        }

        public void PresentErrorPage(string message, Exception exception)
        {
            var page = new ErrorPage();
            page.BindingContext = new ErrorPageViewModel(message, exception, null, _applicationTitle, _version, _navigationBarColor);
            // Remembered so that leaving settings or status while the error shows restores the
            // ErrorPage status.
            _errorPage = new NavigationPage(page);
            SetMainPage(_errorPage);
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
            // The page swap runs on the main thread, and onCompleted is called there too: with
            // null on success, or with the exception SetMainPage threw.
            DeviceExtensions.InvokeOnMainThread(() =>
            {
                Exception error = null;
                try
                {
                    // Set before SetMainPage, so it stays set even when the swap throws.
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
            // Waits until the main thread has applied the resources. A null dictionary becomes an
            // empty one, which clears the earlier App.xaml resources.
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
            // With nothing to show, the result is Cancelled, not Manual.
            if (notifications == null || notifications.Length == 0)
                return new NotificationResult(DismissMode.Cancelled, null);
            foreach (var notification in notifications)
            {
                // The accept button is "Details": true ends the run with this notification, and
                // "Dismiss" moves on to the next one.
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
