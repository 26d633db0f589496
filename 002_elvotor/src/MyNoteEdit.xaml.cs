/*
 * Edits and saves a note for the strain bound as the page's BindingContext. On save, a user
 * without the in-app purchase who already has the free number of notes and is adding a note for a
 * new strain gets an upgrade prompt. Cancelling, a failed purchase or an exception stops the save.
 * Otherwise the note is posted, the page is popped and CallbackEvent is raised for the opener.
 */
using System.Collections.Generic;
using elvotor.Views;
using elvotor.Helpers;
using Xamarin.Forms;

using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using elvotor.Interfaces;

namespace elvotor
{
    public partial class MyNoteEdit
    {
        /// <summary>
        /// Raised only after a successful save and pop, with the button's sender and arguments.
        /// </summary>
        public event System.EventHandler CallbackEvent;
        readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();

        public MyNoteEdit()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _firebaseService.GetStrainNotesAsync();
            // Focus runs only after the awaited service call completes.
            notetext.Focus();
        }

        private async void Handle_Clicked(object sender, System.EventArgs e)
        {
            List<StrainsModel> existingstrain = await _firebaseService.GetStrainNotesAsync();

            StrainsModel selectedStrain = (StrainsModel)BindingContext;

            foreach (StrainsModel ss in existingstrain)
            {
                if (ss.Shortname == selectedStrain.Shortname)
                {
                    break;
                }
            }

            if (!Constants.InAppPurchased)
            {
                List<StrainsModel> strain = await _firebaseService.GetStrainNotesAsync();

                bool exists = strain.Exists(x => x.Shortname == selectedStrain.Shortname);

                // Example: with a limit of 3 and three saved notes, editing one of those strains
                // passes because exists is true, but a fourth strain triggers the prompt.
                if (strain.Count >= Constants.FreeUsesLimit && !exists)
                {
                    bool limit = await DisplayAlert("Limit Reached", "If you’d like to save more Notes, please upgrade to save unlimited Strains and Notes.", "Upgrade", "Cancel");

                    if (!limit)
                    {
                        return;
                    }
                    try
                    {
                        // The finally block removes this loading popup on every path out of the
                        // try, including both returns.
                        await Navigation.PushPopupAsync(new LoadingPage(), true);
                        bool alert = await PurchaseInApp.InAppPurchase();
                        if (!(alert))
                        {
                            return;
                        }
                    }
                    catch (System.Exception)
                    {
                        return;
                    }
                    finally
                    {
                        await Navigation.PopPopupAsync();
                    }
                }
            }

            // Reached when the user has purchased, is under the limit, is editing an existing
            // strain, or has just completed a purchase.
            await _firebaseService.PostStrainNoteAsync(selectedStrain);
            await Navigation.PopAsync();
            CallbackEvent?.Invoke(sender, e);
        }



    }
}
