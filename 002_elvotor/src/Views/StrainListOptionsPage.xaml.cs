/*
 * A filter page that lets the user pick one strain type with radio buttons and any number of
 * effects, symptoms and conditions with checkboxes. Each pick fetches strains from
 * App.parseManager into the dictionary the caller passed in, keyed by filter, and each change
 * reruns ListMatching and updates the result count on the apply button. BindingContext must be the
 * list of prior selections, because the grids are built and pre-checked from it. Applying, or
 * earning a rewarded ad while this page is current, raises CallbackEvent with that dictionary and
 * pops the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MarcTron.Plugin;
using MarcTron.Plugin.CustomEventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using elvotor.Controls;
using elvotor.Model;
using elvotor.Helpers;
using elvotor.Enum;

namespace elvotor.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StrainListOptionsPage : ContentPage
    {
        /// <summary>
        /// Replaced wholesale by BindingContext; entries carry the term as Name and the control's
        /// ClassId as Type, and lookups match on Name only.
        /// </summary>
        List<WACounterModel> PreferenceSelection { get; set; } = new List<WACounterModel>();
        /// <summary>
        /// Keys are parsed column names for effects, symptoms and conditions and the raw term for
        /// strain types; Dictionary.Add throws if a key is already present.
        /// </summary>
        Dictionary<string, List<StrainsModel>> FilterStrainList { get; set; } = new Dictionary<string, List<StrainsModel>>();
        List<StrainsModel> MatchList { get; set; }

        bool PreferenceChanged { get; set; }
        /// <summary>
        /// Set by ResetSelection and cleared by SelectionMatch once the dictionary is empty, so the
        /// burst of uncheck events runs FindMatches once.
        /// </summary>
        bool Resetting { get; set; }

        //callback
        public event EventHandler CallbackEvent;

        public StrainListOptionsPage(Dictionary<string, List<StrainsModel>> filterStrainList)
        {
            InitializeComponent();

            // Holds the caller's dictionary reference, so the fetches and removals below change
            // the caller's object.
            FilterStrainList = filterStrainList;

            // PreferenceSelection is still the empty initial list here, so an empty incoming
            // dictionary labels the button plain "Apply".
            FindMatches();

            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // CrossMTAdmob.Current is shared, so handlers are attached only while visible and
            // detached in OnDisappearing.
            CrossMTAdmob.Current.OnRewarded += Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed += Current_OnRewardedVideoAdClosed;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeAdMob();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // The cast throws if the context is anything other than a List<WACounterModel>.
            PreferenceSelection = (List<WACounterModel>)BindingContext;
            SetupGrids();
        }

        void SetupGrids()
        {
            SetupStrainTypeGrid();
            SetupGrid(EffectsTermsList.EffectsArray, effectsGrid, "effects");
            SetupGrid(SymptomsTermsList.SymptomArray, symptomsGrid, "symptoms");
            SetupGrid(ConditionsTermsList.ConditionArray, conditionsGrid, "conditions");
        }

        void SetupStrainTypeGrid()
        {
            int col = 0;
            foreach (var straintype in StrainTypeTermsList.StrainTypeArray)
            {
                // IsChecked is set before CheckedChanged is attached, so pre-checked types do not
                // fetch again.
                var radioButton = new RadioButton
                {
                    IsChecked = PreferenceSelection.Exists(x => x.Name == straintype),
                    ClassId = "strain",
                    Value = straintype,
                    TextColor = Color.Black,
                    FontSize = 16,
                    GroupName = "strains",
                    HorizontalOptions = LayoutOptions.Center,
                    Content = straintype
                };

                radioButton.CheckedChanged += RadioButton_CheckedChanged;
                // One strain type per column in row 0.
                strainTypeGrid.Children.Add(radioButton, col, 0);
                col++;
            }
        }

        void SetupGrid(string[] termarray, Grid grid, string classId)
        {
            int col = 0, row = 0;
            foreach (var term in termarray)
            {
                // As with the radio buttons, IsSelected is applied before the handler is attached.
                var checkbox = new FilterCheckbox
                {
                    IsSelected = PreferenceSelection.Exists(x => x.Name == term),
                    ClassId = classId,
                    Text = term,
                    HorizontalOptions = LayoutOptions.Start
                };

                checkbox.OnCheckedChanged += FilterCheckbox_OnCheckedChanged;

                // Two columns: terms 0 and 1 fill row 0, term 2 wraps to (0,1), term 3 to (1,1).
                if (col == 2)
                {
                    col = 0;
                    row += 1;
                }

                grid.Children.Add(checkbox, col, row);
                col++;
            }
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            // Tapping apply does nothing until some selection has changed.
            if (PreferenceChanged)
            {
                CallbackEvent?.Invoke(FilterStrainList, EventArgs.Empty);
                UnsubscribeAdMob();
                await Navigation.PopAsync();
            }
        }

        void FilterCheckbox_OnCheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            PreferenceChanged = true;
            FilterCheckbox checkbox = (FilterCheckbox)sender;
            if (e.Value)
            {//add
                // The entry is added before SelectionMatch runs because SelectionMatch checks
                // PreferenceSelection after its fetch to decide whether to keep the result.
                PreferenceSelection.Add(new WACounterModel { Name = checkbox.Text, Type = checkbox.ClassId });
                SelectionMatch(checkbox.ClassId, checkbox.Text, true);
            }
            else//remove
            {
                // If no entry has that name, Find returns null and Remove does nothing.
                PreferenceSelection.Remove(PreferenceSelection.Find(x => x.Name == checkbox.Text));
                SelectionMatch(checkbox.ClassId, checkbox.Text, false);
            }
        }

        void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            PreferenceChanged = true;
            RadioButton radioButton = (RadioButton)sender;
            if (e.Value)
            {
                // Name comes from Value and the filter key from Content; both hold the same strain
                // type string.
                PreferenceSelection.Add(new WACounterModel { Name = radioButton.Value.ToString(), Type = radioButton.ClassId });
                SelectionMatch(radioButton.ClassId, radioButton.Content.ToString(), true);
            }
            else
            {
                // Checking another button in the "strains" group unchecks the old one, which lands
                // here and removes its entry and strains.
                PreferenceSelection.Remove(PreferenceSelection.Find(x => x.Name == radioButton.Value.ToString()));
                SelectionMatch(radioButton.ClassId, radioButton.Content.ToString(), false);
            }
        }

        void Reset_Clicked(object sender, EventArgs e)
        {
            // With nothing selected there is nothing to clear, so PreferenceChanged stays as it
            // was.
            if (PreferenceSelection.Count > 0)
            {
                PreferenceChanged = true;
                ResetSelection();
            }
        }

        private void ResetSelection()
        {
            // Must be set before any control is unchecked, since each uncheck raises a handler
            // that reaches SelectionMatch.
            Resetting = true;
            // Active controls are gathered into lists first and only then unchecked.
            List<View> strainTypesActive = strainTypeGrid.Children.ToList()
                .FindAll(x => ConvertToRadioButtion(x).IsChecked);
            List<View> effectsActive = effectsGrid.Children.ToList()
                .FindAll(x => ConvertToFilterCheckbox(x).IsSelected);
            List<View> symptomsActive = symptomsGrid.Children.ToList()
                .FindAll(x => ConvertToFilterCheckbox(x).IsSelected);
            List<View> conditionsActive = conditionsGrid.Children.ToList()
                .FindAll(x => ConvertToFilterCheckbox(x).IsSelected);

            List<View> selectedFilterCheckboxes = effectsActive.Concat(symptomsActive).Concat(conditionsActive).ToList();

            // Each uncheck raises RadioButton_CheckedChanged with false.
            foreach (RadioButton rb in strainTypesActive)
                rb.IsChecked = false;

            UnselectFilterCheckbox(selectedFilterCheckboxes);
        }

        RadioButton ConvertToRadioButtion(View view) => (RadioButton)view;
        FilterCheckbox ConvertToFilterCheckbox(View view) => (FilterCheckbox)view;

        private void UnselectFilterCheckbox(List<View> filterCheckboxes)
        {
            foreach (FilterCheckbox fc in filterCheckboxes)
            {
                // Setting IsSelected to false is expected to raise OnCheckedChanged, which removes
                // the entry and its strains.
                fc.IsSelected = false;
            }
        }

        void Current_OnRewardedVideoAdClosed(object sender, EventArgs e)
        {
            // Loads the next rewarded video once the current one closes.
            CrossMTAdmob.Current.LoadRewardedVideo(Constants.RewardAdKey);
        }

        async void Current_OnRewarded(object sender, MTEventArgs e)
        {
            // The shared ad event can fire while another page is on top, so only the current page
            // reacts.
            if (GetCurrentPage.CurrentPageType() != typeof(StrainListOptionsPage))
                return;

            Constants.Rewarded = true;

            // Unlike the apply button, a reward pops the page even when nothing changed, raising
            // the callback only if something did.
            if (PreferenceChanged)
                CallbackEvent?.Invoke(FilterStrainList, EventArgs.Empty);
            UnsubscribeAdMob();
            await Navigation.PopAsync();
        }

        void UnsubscribeAdMob()
        {
            CrossMTAdmob.Current.OnRewarded -= Current_OnRewarded;
            CrossMTAdmob.Current.OnRewardedVideoAdClosed -= Current_OnRewardedVideoAdClosed;
        }

        async Task<bool> GetFilterData(string filter, string filterType)
        {
            // An unrecognized filterType adds nothing and still returns true.
            switch (filterType)
            {
                case "effects":
                    // The parsed column name is both the dictionary key and the query argument.
                    FilterStrainList.Add(EffectsTermsList.ParseColumnName(filter),
                        await App.parseManager.GetEffectsAsync(EffectsTermsList.ParseColumnName(filter)));
                    break;

                case "strain":
                    FilterStrainList.Add(filter,
                        await App.parseManager.GetStrainTypeAsync(filter));
                    break;

                case "conditions":
                    FilterStrainList.Add(ConditionsTermsList.ParseColumnName(filter),
                        await App.parseManager.GetConditionStrainAsync(ConditionsTermsList.ParseColumnName(filter)));
                    break;

                case "symptoms":
                    FilterStrainList.Add(SymptomsTermsList.ParseColumnName(filter),
                        await App.parseManager.GetsymptomStrainAsync(SymptomsTermsList.ParseColumnName(filter)));
                    break;
            }
            return true;
        }

        void FindMatches()
        {
            // Recomputed from the whole dictionary on every call.
            MatchList = ListMatching.ListStrainMatches(FilterStrainList);
            UpdateButton();
        }

        void UpdateButton()
        {
            string buttonText = "Apply";
            // No matches and no selection gives "Apply"; selections with no matches give "Apply
            // (No Results)"; 12 matches give "Apply (12 Results)".
            if (!MatchList.Any() && !PreferenceSelection.Any())
            {
                FilterButton.Text = buttonText;
            }
            else if (!MatchList.Any())
            {
                FilterButton.Text = buttonText + " (No Results)";
            }
            else
            {
                FilterButton.Text = buttonText + " (" + MatchList.Count + " Results)";
            }

        }

        /// <summary>
        /// Runs as async void, so handlers do not wait for it and several calls can overlap while
        /// fetches are in flight.
        /// </summary>
        async void SelectionMatch(string filterType, string filter, bool addingFilter)
        {
            if (addingFilter)
            {
                try
                {
                    // On failure it waits 500 ms and retries once; a second failure is swallowed,
                    // leaving no dictionary entry for that filter.
                    await GetFilterData(filter, filterType);
                }
                catch
                {
                    await Task.Delay(500);
                    try
                    {
                        await GetFilterData(filter, filterType);
                    }
                    catch
                    {
                    }
                }
            }
            //removed, or unchecked while its strains were loading
            if (!PreferenceSelection.Exists(x => x.Name == filter))
            {
                // For removals this is the normal path; for additions it drops strains that
                // finished loading after the user had already unchecked the filter.
                switch (filterType)
                {
                    case "effects":
                        FilterStrainList.Remove(EffectsTermsList.ParseColumnName(filter));
                        break;

                    case "strain":
                        FilterStrainList.Remove(filter);
                        break;

                    case "conditions":
                        FilterStrainList.Remove(ConditionsTermsList.ParseColumnName(filter));
                        break;

                    case "symptoms":
                        FilterStrainList.Remove(SymptomsTermsList.ParseColumnName(filter));
                        break;
                }
            }
            //guard clause so matches are not recomputed while ResetSelection is still clearing filters
            if (Resetting && FilterStrainList.Count != 0)
            {
                // While a reset is still emptying the dictionary, recomputing matches is skipped.
                return;
            }
            // The call that empties the dictionary ends the reset and falls through to a single
            // FindMatches.
            if (Resetting && FilterStrainList.Count == 0)
            {
                Resetting = false;
            }

            FindMatches();
        }
    }
}
