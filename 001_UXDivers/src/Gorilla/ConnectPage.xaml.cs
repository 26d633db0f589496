/*
 * Code-behind for the connect page, which only loads its XAML.
 */
using Color = Xamarin.Forms.Color;

using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public partial class ConnectPage : ContentPage
	{
		public ConnectPage()
		{
			InitializeComponent();
		}
	}
}
