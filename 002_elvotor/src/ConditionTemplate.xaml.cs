/*
 * Shows the strains linked to one condition and lets the user open a strain or a note for that
 * condition. Setting the binding context loads the list, and any load failure swaps it for a
 * no-internet panel that Reload retries. Rewarded-ad handlers are attached while the page is
 * showing and detached when it disappears or a strain is opened. A reward earned on this page
 * opens the note editor.
 */
using System;

using Xamarin.Forms;
using elvotor.Helpers;
using elvotor.Interfaces;
using elvotor.Enum;
using Plugin.Connectivity;

namespace elvotor
{
	public partial class ConditionTemplate : ContentPage
	{
		readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();

		public ConditionTemplate()
		{
			InitializeComponent();
			// Before layout the height is negative, so this call usually returns early and
			// OnAppearing repeats it.
			AdjustListViewHeight();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			AdjustListViewHeight();
			// These handlers are removed in OnDisappearing, so they do not pile up each time the
			// page reappears.
			MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
			MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
			MarcTron.Plugin.CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);

			if (!CrossConnectivity.Current.IsConnected)
			{
				nointernetstack.IsVisible = true;
				listView.IsVisible = false;
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
			MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
		}

		void AdjustListViewHeight()
		{
			//not laid out yet: the list keeps its own height
			if (layout.Height < 0)
			{
				return;
			}
			if (Constants.ShowAd)
			{
				// The ad's space is taken off the list: a 600 layout with a 50 ad gives the list
				// 550.
				listView.HeightRequest = layout.Height - AdView.Height;
			}
			else
			{
				listView.HeightRequest = layout.Height;
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			Getinfo();
		}

		void Current_OnRewarded(object sender, MarcTron.Plugin.CustomEventArgs.MTEventArgs e)
		{

			// The reward event fires app-wide, so other pages' rewards are ignored here.
			if (GetCurrentPage.CurrentPageType() != typeof(ConditionTemplate))
			{
				return;
			}

			Constants.Rewarded = true;
			SaveNote(null, null);
		}
		void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
		{
			MarcTron.Plugin.CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
		}

		async void SaveNote(object sender, System.EventArgs e)
		{
			try
			{
				var strain = (StrainsModel)BindingContext;
				var straindownload = await _firebaseService.GetStrainNotesAsync();
				var myNote = new MyNoteEdit();

				AnalyticsHelper.LogEvent(AnalyticsOptions.NoteSelected, AnalyticsOptions.ConditionTemplate, strain.Shortname);


				// If a note already exists for this shortname, that note is opened instead of a
				// fresh one built from the strain.
				if (straindownload.Exists(x => x.Shortname == strain.Shortname))
				{
					myNote.BindingContext = straindownload.Find(x => x.Shortname == strain.Shortname);
					await Navigation.PushAsync(myNote);
					return;
				}

				myNote.BindingContext = strain;
				await Navigation.PushAsync(myNote);
			}
			catch
			{

				await DisplayAlert("Notes", "There was an issue loading the notes page. Please try again later.", "Ok");
			}
		}

		void Reload_Clicked(object sender, System.EventArgs e)
		{
			// Getinfo is not awaited, so these visibility changes run first, and a failed reload
			// can hide the list again.
			Getinfo();
			nointernetstack.IsVisible = false;
			listView.IsVisible = true;
		}

		async void Getinfo()
		{
			try
			{
				var condition = (StrainsModel)BindingContext;
				var ConditionStrain = await App.parseManager.GetConditionStrainAsync(ConditionsTermsList.ParseColumnName(condition.Shortname));

				listView.ItemsSource = Version5ImageRemover.StrainVersion5ImageRemover(ConditionStrain);

				// The loading indicator is hidden only after a successful load.
				Indicator.IsVisible = false;
			}

			catch (Exception)
			{
				listView.IsVisible = false;
				nointernetstack.IsVisible = true;
			}



		}

		async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			try
			{
				// Detaching here stops a reward earned on the next page from opening a note.
				MarcTron.Plugin.CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
				MarcTron.Plugin.CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;

				// A missing or non-strain selection gives null, so `strain.name2` throws and the
				// error alert is shown.
				var strain = e.SelectedItem as StrainsModel;

				var straintemplatePage = new StrainsTemplate();

				straintemplatePage.BindingContext = await App.parseManager.GetCompleteSelectedStrainDataAsync(strain.name2);

				AnalyticsHelper.LogEvent(AnalyticsOptions.StrainSelected, AnalyticsOptions.ConditionTemplate, strain.name2);

				await Navigation.PushAsync(straintemplatePage);
			}
			catch
			{

				await DisplayAlert("Error", "Try selecting your strain again.", "Ok");
			}
		}
	}
}
