// Stand-in of MarcTron AdMob's MTAdView: a banner ad shown as a one-line "[ad]" placeholder.
using Xamarin.Forms;

namespace MarcTron.Plugin.Controls
{
    public class MTAdView : ContentView
    {
        public static readonly BindableProperty AdsIdProperty = BindableProperty.Create(nameof(AdsId), typeof(string), typeof(MTAdView));

        public MTAdView()
        {
            Content = new Label { Text = "[ad]" };
        }

        /// <summary>
        /// The ad unit of the banner.
        /// </summary>
        public string AdsId
        {
            get { return (string)GetValue(AdsIdProperty); }
            set { SetValue(AdsIdProperty, value); }
        }
    }
}
