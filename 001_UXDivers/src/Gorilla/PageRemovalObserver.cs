/*
 * Watches the page that holds an image holder: when that page disappears, the holder's active
 * image download is cancelled. The page is looked up when it disappears, so the holder may be
 * added to its page after the observer is created.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal class PageRemovalObserver
    {
        readonly VisualElement _element;
        readonly Application _application;

        public PageRemovalObserver(VisualElement element)
        {
            _element = element;
            _application = Application.Current;
            if (_application != null)
            {
                _application.PageDisappearing += OnPageDisappearing;
            }
        }

        void OnPageDisappearing(object sender, Page page)
        {
            for (Element e = _element; e != null; e = e.Parent)
            {
                if (e == page)
                {
                    ImageProperties.CancelAnyActiveDownloadTaskFor(_element);
                    return;
                }
            }
        }

        public void Dettach()
        {
            if (_application != null)
            {
                _application.PageDisappearing -= OnPageDisappearing;
            }
        }
    }
}
