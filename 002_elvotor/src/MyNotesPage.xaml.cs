/*
 * Shows the user's strain notes from the injected Firebase service in a list, reloading them
 * whenever the page appears and on pull-to-refresh. Selecting a row opens an edit page bound to
 * that note, a context action deletes notes by short name and reloads, and the add action opens a
 * page whose callback shows a toast.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using elvotor.Helpers;
using elvotor.Interfaces;
using elvotor.Views;
using Constants = elvotor.Constants;

namespace elvotor
{
    public partial class MyNotesPage : ContentPage
    {
        /// <summary>
        /// Resolved once per page instance and shared by every load and delete below.
        /// </summary>
        private readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();
        public MyNotesPage()
        {
            InitializeComponent();
            AdjustListViewHeight();
        }

        async void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            
            var item = e.SelectedItem as StrainsModel;
            var itempage = new MyNoteEdit();
            itempage.BindingContext = item;
            AnalyticsHelper.LogEvent(Enum.AnalyticsOptions.NoteSelected, Enum.AnalyticsOptions.MyNotesPage, item.name2);
            await Navigation.PushAsync(itempage);
        }

        void AdjustListViewHeight()
        {
            if (Constants.ShowAd)
            {
                // With ads shown, the ad's height is subtracted, e.g. stack 800 and ad 50 give
                // 750.
                listView.HeightRequest = PageStack.Height - AdView.Height;
            }
            else
            {
                listView.HeightRequest = PageStack.Height;
            }
        }

        async void DeleteAction(object sender, EventArgs e)
        {

            // Re-fetches all notes and deletes each one whose Shortname matches the menu item's
            // CommandParameter text, so several notes sharing that name are all removed.
            List<StrainsModel> notes = await _firebaseService.GetStrainNotesAsync();
            var menuitem = (MenuItem)sender;
            foreach (var item in notes)
            {

                if (item.Shortname == menuitem.CommandParameter.ToString())
                {
                    await _firebaseService.DeleteStrainNotesAsync(item);
                }
            }

            // Reloads from the service after the deletes so the list reflects them.
            listView.BeginRefresh();
            listView.ItemsSource = await _firebaseService.GetStrainNotesAsync();
            listView.EndRefresh();
        }
        async Task<bool> Getlistinfo()
        {
            listView.ItemsSource = await _firebaseService.GetStrainNotesAsync();
            // Always returns true; callers only await it as a reload.
            return true;
        }

        async void AddToList_Clicked(object sender, EventArgs e)
        {
            QuickNoteAddPage page = new QuickNoteAddPage();
            page.CallbackEvent += QuickNoteAddPage_CallbackEvent;
            await Navigation.PushAsync(page);


        }

        void QuickNoteAddPage_CallbackEvent(object sender, EventArgs e)
        {

            XFToast.ShortMessage("Note Saved!");
        }
        async void RefreshView_Refreshing(object sender, EventArgs e)
        {
            try
            {
                // The finally block clears the refresh indicator even when loading throws.
                RefreshView.IsRefreshing = true;
                await Getlistinfo();
            }
            catch (Exception)
            {

            }
            finally
            {
                RefreshView.IsRefreshing = false;
            }
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            AdjustListViewHeight();
            // Reloading on every appearance picks up notes changed on pushed pages.
            await Getlistinfo();
        }
    }
}
