/*
 * Defines an attached string property, Content. When it changes on a WebView, the view's Source is
 * replaced with an HtmlWebViewSource built from the new value. On any other BindableObject the
 * value is stored but has no visible effect. The default value is an empty string, and bindings
 * are two-way by default.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public class WebViewProperties
	{
		/// <summary>
		/// The change callback runs on every value change and passes the old and new values as
		/// strings.
		/// </summary>
		public static BindableProperty ContentProperty = BindableProperty.Create("Content", typeof(string), typeof(WebViewProperties), "", BindingMode.TwoWay, null, (bindable, oldValue, newValue) => 
		{
			OnWebViewContentPropertyChanged(bindable, (string)oldValue, (string)newValue);
		});



		public static string GetContent(BindableObject bo)
		{
			return (string)bo.GetValue(ContentProperty);
		}

		public static void SetContent(BindableObject bo, string value)
		{
			bo.SetValue(ContentProperty, value);
		}

		public static void OnWebViewContentPropertyChanged(BindableObject bo, string oldValue, string newValue)
		{
			var wv = bo as WebView;
			if (wv != null)
			{
				wv.Source = new HtmlWebViewSource { Html = newValue };
			}
		}

	}
}
