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
        IReadOnlyList<PopupPage> PopupStack { get; }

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
    /// Keeps the popup stack. A popup is shown as a modal page of the main page that is current when
    /// it is pushed and is popped from that same navigation; with no main page yet it is only kept on the stack.
    /// </summary>
    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<KeyValuePair<PopupPage, INavigation>> _stack = new List<KeyValuePair<PopupPage, INavigation>>();

        public IReadOnlyList<PopupPage> PopupStack => _stack.ConvertAll(p => p.Key);

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Exists(p => p.Key == page))
                throw new InvalidOperationException("The page has been pushed already.");

            var navigation = Application.Current?.MainPage?.Navigation;
            _stack.Add(new KeyValuePair<PopupPage, INavigation>(page, navigation));
            if (navigation != null)
                await navigation.PushModalAsync(page, animate);
        }

        public async Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new InvalidOperationException("No page in the popup stack.");

            var top = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            var navigation = top.Value;
            if (navigation != null && navigation.ModalStack.Count > 0 && navigation.ModalStack[navigation.ModalStack.Count - 1] == top.Key)
                await navigation.PopModalAsync(animate);
        }
    }
}
