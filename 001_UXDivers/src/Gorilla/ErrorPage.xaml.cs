/*
 * Code-behind for the error page, which only loads its XAML.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public partial class ErrorPage : ContentPage
	{
		public ErrorPage()
		{
			InitializeComponent();
		}
	}
}
