/*
 * Clears the issues list selection each time the page appears, so an item tapped earlier is no
 * longer selected and can be tapped again.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Status page
	/// </summary>
	public partial class StatusPage : ContentPage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StatusPage"/> class.
		/// </summary>
		public StatusPage()
		{
			InitializeComponent();
			this.Appearing += StatusPageAppearing;
		}

		private void StatusPageAppearing(object sender, EventArgs e)
		{
			IssuesList.SelectedItem = null;
		}
	}
}
