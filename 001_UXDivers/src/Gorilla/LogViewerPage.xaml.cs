/*
 * Code-behind for the log viewer page; it loads the XAML-declared content.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    public partial class LogViewerPage : ContentPage
    {
        public LogViewerPage()
        {
            InitializeComponent();
        }
    }
}
