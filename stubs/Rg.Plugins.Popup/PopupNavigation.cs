// Stand-in of Rg.Plugins.Popup's navigation: popups are pushed as modal pages of the application's main page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupNavigationImpl();

        public static Task PopAsync(bool animate = true)
        {
            return Instance.PopAsync(animate);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
        {
            return PopupNavigation.Instance.PushAsync(page, animate);
        }

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}

namespace Rg.Plugins.Popup
{
    using Rg.Plugins.Popup.Contracts;

    /// <summary>
    /// Keeps the popup stack. A popup is shown as a modal page of the application's main page (the modal
    /// stack is the application's); with no main page yet it is only kept on the stack.
    /// </summary>
    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> _stack = new List<PopupPage>();
        Application _watched;

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already.");

            _stack.Add(page);
            WatchBackButton();
            var navigation = Application.Current?.MainPage?.Navigation;
            if (navigation != null)
                await navigation.PushModalAsync(page, animate);
        }

        public async Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("No page in the popup stack.");

            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            var navigation = Application.Current?.MainPage?.Navigation;
            if (navigation != null && navigation.ModalStack.Count > 0 && navigation.ModalStack[navigation.ModalStack.Count - 1] == page)
                await navigation.PopModalAsync(animate);
        }

        /// <summary>
        /// A popup closed by the back button leaves the popup stack too.
        /// </summary>
        void WatchBackButton()
        {
            var app = Application.Current;
            if (app == null || app == _watched)
                return;
            if (_watched != null)
                _watched.ModalPopped -= App_ModalPopped;
            _watched = app;
            app.ModalPopped += App_ModalPopped;
        }

        void App_ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            if (e.Modal is PopupPage page)
                _stack.Remove(page);
        }
    }
}
