/*
 * List cell that, once its XAML is loaded, sizes its frame to a fraction of the screen width.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace elvotor.ViewModel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselFrameViewCell : ViewCell
    {
        public CarouselFrameViewCell()
        {
            InitializeComponent();
            SetFrameSize();
        }

        private void SetFrameSize()
        {
            // Pixels divided by density give device-independent units: 1080 px at density 3 is
            // 360, and 360 / 3.25 is about 110.8.
            frame.WidthRequest = DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density / 3.25;
        }
    }
}
