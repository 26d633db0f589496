/*
 * Code-behind for the settings page: it builds its view model, which hands over the available
 * languages once, fills the language picker with them, and opens the log through the view model.
 */
using System;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
	public partial class SettingsPage : ContentPage
	{
		internal SettingsPage(Action back, Action viewLog, Func<DefaultAppConnector.Images, ImageSource> imageResolver, string applicationTitle, string version, Color? navigationBarColor)
		{
			InitializeComponent();
			BindingContext = new SettingsPageViewModel(back, viewLog, imageResolver, SetLanguages, applicationTitle, version, navigationBarColor);
		}

		void SetLanguages(string[] languages)
		{
			LanguagePicker.ItemsSource = languages;
		}

		void OnViewLogTapped(object sender, EventArgs e)
		{
			((SettingsPageViewModel)BindingContext).ViewLog();
		}
	}
}
