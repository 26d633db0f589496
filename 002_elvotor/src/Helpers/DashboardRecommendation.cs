/*
 * Builds the dashboard's recommended strain groups from per-user preference tallies, stored as
 * JSON under the "StrainPreferences" device preference. Strains are scanned against fixed term
 * arrays for conditions, symptoms, effects and strain type. The matches are counted into static
 * int arrays, turned into WACounterModel entries and saved, and adding or removing a strain later
 * raises or lowers those tallies. CalculateSuggestedStrains reads the tallies and asks the Parse
 * manager for strains matching each term, using default preferences when fewer than four exist.
 * The counting steps share static state, so ExtractStrainInformation must run before
 * CalculateStrainPreferenceCounter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Parse;
using elvotor.Enum;
using elvotor.Interfaces;
using elvotor.Model;
using elvotor.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace elvotor.Helpers
{
    public static class DashboardRecommendation
    {
        // arrays for calculating preferences
        private static int[] Conditionslist { get; set; }
        /// <summary>
        /// Like Conditionslist above, each tally array is parallel to its term array: slot i counts
        /// how many processed strains matched term i. InitializeVariables recreates them, so they
        /// hold only the counts from the latest extraction.
        /// </summary>
        private static int[] Symptomslist { get; set; }
        private static int[] Effectslist { get; set; }
        private static int[] Straintypelist { get; set; }

        /// <summary>
        /// Filled by CalculateStrainPreferenceCounter with condition, symptom and effect entries in
        /// term-array order, not sorted. Strain-type entries go to SortedStrainTypeCounter, and
        /// callers append those before use.
        /// </summary>
        public static List<WACounterModel> SortedCounter { get; set; }
        public static List<WACounterModel> SortedStrainTypeCounter { get; set; }

        /// <summary>
        /// Holds the last preference list loaded from or written to the "StrainPreferences" key.
        /// </summary>
        public static List<WACounterModel> StrainPreferenceList { get; set; }

        public static IEnumerable<ParseObject> StrainDashboardList { get; set; }

        private static readonly IFirebaseService _firebaseService = DependencyService.Get<IFirebaseService>();
        /// <summary>
        /// These are the type tags stored on each WACounterModel. ProvideRelevantStrains switches
        /// on the same literal strings, so an entry whose tag differs from the case labels falls to
        /// the default branch and is skipped.
        /// </summary>
        public static string Condition = "conditions";
        public static string Symptom = "symptoms";
        public static string Effect = "effects";
        public static string StrainType = "strain";


        /************************ Most Important Part **********************/
        // calculate the suggested strains based on the users preferences
        // 4 categories of suggestions if are added in total by using the users preferences
        // if the users have no preferences we provide arbitrary strains
        public static async Task<Dictionary<string,List<StrainsModel>>> CalculateSuggestedStrains()
        {

            Dictionary<string, List<StrainsModel>> suggestedStrains = new Dictionary<string, List<StrainsModel>>();

            // saved preferences are not present we need to calc them at first
            if (!Preferences.ContainsKey("StrainPreferences"))
            {
                // With no stored tallies yet, they are derived from the user's saved strains
                // fetched through the Firebase service.
                var savedStraisn = await _firebaseService.GetSavedStrainsAsync();
                if(savedStraisn.Any())
                {
                    await CalculatePreferences(savedStraisn);
                    // CalculatePreferences writes nothing when no saved strain passes its rating
                    // filter. The "[]" default then yields an empty list, and the arbitrary branch
                    // is taken.
                    var savedPreferences = JsonConvert.DeserializeObject<List<WACounterModel>>(Preferences.Get("StrainPreferences", "[]"));

                    // At least four tallies are required; with three, for example, the default
                    // preferences are used instead.
                    if (savedPreferences.Any() && savedPreferences.Count >= 4)
                    {
                        suggestedStrains = await ProvideRelevantStrains(savedPreferences);
                    }
                    else// in case you have not enough preferences we provide arbitrary strains
                    {
                        suggestedStrains = await ProvideArbitraryStrains();
                    }
                }
                else
                {
                    suggestedStrains = await ProvideArbitraryStrains();
                }

            }
            // otherwise we load the calculated preferences
            else
            {
                // The key is known to exist on this branch, so the stored JSON is read rather than
                // the null default.
                var savedPreferences = JsonConvert.DeserializeObject<List<WACounterModel>>(Preferences.Get("StrainPreferences", null));

                if (savedPreferences.Any() && savedPreferences.Count >= 4)
                {
                    suggestedStrains = await ProvideRelevantStrains(savedPreferences);
                }
                else// in case you have not enough preferences we provide arbitrary strains
                {
                    suggestedStrains = await ProvideArbitraryStrains();
                }

            }
            // The result is also shared through Constants.CurrentRecommendedStrains.
            Constants.CurrentRecommendedStrains = suggestedStrains;
            return suggestedStrains;
        }

        /// <summary>
        /// Returns the cached strain of the day, fetching and caching a new one when none is stored
        /// or the stored one was created on an earlier calendar day. A strain created yesterday at
        /// 23:00 is replaced at 00:05 today, while one created this morning is kept.
        /// </summary>
        public static async Task<StrainsModel> SetStrainOfDay()
        {
            if(StrainOfDayManager.ContainsStrainofDay())
            {
                var strain = JsonConvert.DeserializeObject<StrainsModel>(StrainOfDayManager.GetStrainofDay());

                // Only local dates are compared, and DateCreated must be set on the cached strain
                // because .Value is read directly.
                if (DateTime.Now.Date > strain.DateCreated.Value.Date)
                {
                    return await SaveNewStrainOfDay();
                }
                return strain;
            }
            else
            {
                return await SaveNewStrainOfDay();
            }

        }

        /// <summary>
        /// Fetches the day's strain from the Parse manager and stores it, so later calls reuse it
        /// until the date changes.
        /// </summary>
        private static async Task<StrainsModel> SaveNewStrainOfDay()
        {
            var strainOfDay = await App.parseManager.GetStrainOfDayAsync();
            StrainOfDayManager.SaveStrainofDay(strainOfDay);
            return strainOfDay;
        }

        /// <summary>
        /// Turns preferences into titled strain groups, highest count first. For each preference,
        /// the Parse query for its Type runs with the term name. A non-empty result is added under
        /// a key made of a random title from that type's title array followed by the term name.
        /// Empty results and unknown types add nothing, so there can be fewer groups than
        /// preferences. Dictionary.Add throws if two preferences produce the same key.
        /// </summary>
        private static async  Task<Dictionary<string, List<StrainsModel>>> ProvideRelevantStrains(List<WACounterModel> savedPreferences)
        {
            Dictionary<string, List<StrainsModel>> strains = new Dictionary<string, List<StrainsModel>>();
            // initial saved preferences order by count DESC
            savedPreferences = savedPreferences.OrderByDescending(x => x.Count).ToList();
            StrainDashboardList = new ParseObject[0];
            foreach (WACounterModel preference in savedPreferences)
            {
                switch (preference.Type)
                {
                    case "conditions":
                        {
                            var conditions = await App.parseManager.GetDashboardConditionDataASync(preference.Name);
                            // Random.Next(0, n) returns an index from 0 to n-1, so any title in
                            // the array can be chosen.
                            var rand = new Random().Next(0, ConditionDashboardTitlesList.TitleArray.Length);
                            if (conditions.Any())
                            {
                                strains.Add(ConditionDashboardTitlesList.TitleArray[rand] + preference.Name, conditions);
                            }
                            break;
                        }
                    case "symptoms":
                        {
                            var symptoms = await App.parseManager.GetDashboardSymptomDataASync(preference.Name);
                            var rand = new Random().Next(0, SymptomDashboardTitlesList.TitleArray.Length);
                            if (symptoms.Any())
                            {
                                strains.Add(SymptomDashboardTitlesList.TitleArray[rand] + preference.Name, symptoms);
                            }
                            break;
                        }
                    case "effects":
                        {
                            var effects = await App.parseManager.GetDashboardEffectsDataASync(preference.Name);
                            var rand = new Random().Next(0, EffectsDashboardTitlesList.TitleArray.Length);
                            if (effects.Any())
                            {
                                strains.Add(EffectsDashboardTitlesList.TitleArray[rand] + preference.Name, effects);
                            }
                            break;
                        }
                    case "strain":
                        {
                            var straintype = await App.parseManager.GetDashboardStrainTypeListAsync(preference.Name);
                            var titles = new string[] { };
                            // Indica gets its own title set; every other strain type uses the
                            // general strain-type titles.
                            if (preference.Name == StrainTypeTerms.Indica)
                                titles = StrainTypeDashboardIndicaTitlesList.TitleArray;
                            else
                                titles = StrainTypeDashboardTitlesList.TitleArray;

                            var rand = new Random().Next(0, titles.Length);

                            if (straintype.Any())
                            {
                                strains.Add(titles[rand] + preference.Name, straintype);
                            }

                            break;
                        }
                    default:
                        break;
                }
            }

            return strains;
        }


        /// <summary>
        /// Runs the built-in DefaultPreferences list through the same query and titling path as
        /// real tallies.
        /// </summary>
        private static async Task<Dictionary<string, List<StrainsModel>>> ProvideArbitraryStrains()
        {
            // just provide the defaults
            return  await ProvideRelevantStrains(DefaultPreferences.DefaultStrainPreferences.ToList());
        }

        // updates the preference list by a explicitly addition of the strain, using  the old information and adding the strain against the individual counters
        public static bool AddStrainProperty(List<StrainsModel> strains)
        {
            // Re-counts only the given strains, then merges their terms into the stored tallies. A
            // stored term gains exactly one whatever its count in this batch, and a new term is
            // stored with its batch count. For example, stored X=5 plus two strains both listing X
            // and Y gives X=6 and a new Y=2.
            ExtractStrainInformation(strains);
            CalculateStrainPreferenceCounter();
            SortedCounter.AddRange(SortedStrainTypeCounter);
            StrainPreferenceList = JsonConvert.DeserializeObject<List<WACounterModel>>(Preferences.Get("StrainPreferences", "[]"));

            for (int i = 0; i < SortedCounter.Count; i++)
            {
                // Entries are matched by Name alone; Type is not compared.
                var index = StrainPreferenceList.FindIndex(x => x.Name == SortedCounter[i].Name);
                if (index >= 0)
                {
                    StrainPreferenceList[index].Count = StrainPreferenceList[index].Count + 1;
                }
                else
                {
                    StrainPreferenceList.Add(SortedCounter[i]);
                }
            }
            // There is no catch in this method, so an exception before this line propagates and
            // nothing is saved.
            Preferences.Set("StrainPreferences", JsonConvert.SerializeObject(StrainPreferenceList));
            return true;
        }

        // updates the preference list by a explicitly substraction of the strain, using  the old information and substrating the strain against the individual counters
        public static bool SubtractStrainProperty(List<StrainsModel> strains)
        {
            try
            {
                // Does the same re-count as AddStrainProperty, but each matched stored term loses
                // one. An entry at 1 or less is removed, and terms not stored are ignored. For
                // example, stored X=3 and Y=1, after removing a strain with X and Y, leave X=2
                // with Y gone.
                ExtractStrainInformation(strains);
                CalculateStrainPreferenceCounter();
                SortedCounter.AddRange(SortedStrainTypeCounter);
                StrainPreferenceList = JsonConvert.DeserializeObject<List<WACounterModel>>(Preferences.Get("StrainPreferences", "[]"));

                foreach (var strain in SortedCounter)
                {
                    var index = StrainPreferenceList.FindIndex(x => x.Name == strain.Name);
                    if (index >= 0)
                    {
                        if (StrainPreferenceList[index].Count > 1)
                        {
                            StrainPreferenceList[index].Count = StrainPreferenceList[index].Count - 1;
                        }
                        else
                        {
                            StrainPreferenceList.Remove(StrainPreferenceList[index]);
                        }
                    }
                }

                Preferences.Set("StrainPreferences", JsonConvert.SerializeObject(StrainPreferenceList));
            }
            catch (Exception e)
            {
                // Any exception returns false before Preferences.Set runs, leaving the stored
                // tallies unchanged.
                return false;
            }
            return true;
        }

        // do the whole strain calculation in a bundling mechanism
        public static bool ExtractStrainInformation(List<StrainsModel> strains)
        {
            // Resets every tally array and both counter lists, so each extraction starts from zero
            // and replaces earlier results.
            InitializeVariables();

            foreach (StrainsModel strain in strains)
            {
                ForLoopExtraction(strain);
            }

            return true;
        }

        // get the single counter for all the arrays
        public static bool CalculateStrainPreferenceCounter()
        {
            // Turns the tally arrays into counter entries, skipping zero slots and taking each
            // name from the same index of the matching term array. If two strains matched
            // condition term 2, Conditionslist[2] is 2 and one entry with Count 2 and Type
            // "conditions" is produced. Strain-type entries are kept in a separate list.
            List<WACounterModel> list = new List<WACounterModel>();
            List<WACounterModel> strainTypeList = new List<WACounterModel>();

            for (int i = 0; i < Conditionslist.Length; i++)
            {
                if (Conditionslist[i] > 0)
                {
                    WACounterModel model = new WACounterModel
                    {
                        Name = ConditionsTermsList.ConditionArray[i],
                        Count = Conditionslist[i],
                        Type = Condition
                    };
                    list.Add(model);
                }
            }
            for (int s = 0; s < Symptomslist.Length; s++)
            {
                if (Symptomslist[s] > 0)
                {
                    WACounterModel model = new WACounterModel
                    {
                        Name = SymptomsTermsList.SymptomArray[s],
                        Count = Symptomslist[s],
                        Type = Symptom
                    };
                    list.Add(model);
                }
            }
            for (int s = 0; s < Effectslist.Length; s++)
            {
                if (Effectslist[s] > 0)
                {
                    WACounterModel model = new WACounterModel
                    {
                        Name = EffectsTermsList.EffectsArray[s],
                        Count = Effectslist[s],
                        Type = Effect
                    };
                    list.Add(model);
                }
            }
            for (int s = 0; s < Straintypelist.Length; s++)
            {
                if (Straintypelist[s] > 0)
                {
                    WACounterModel model = new WACounterModel
                    {
                        Name = StrainTypeTermsList.StrainTypeArray[s],
                        Count = Straintypelist[s],
                        Type = StrainType
                    };
                    strainTypeList.Add(model);
                }
            }

            SortedCounter = list;
            SortedStrainTypeCounter = strainTypeList;
            return true;
        }

        // here happens the whole basic magic of the strain analyzation
        // elements of the strain will be searched for specific words and the counter array will raise for the specific element 
        private static bool ForLoopExtraction(StrainsModel strain)
        {
            // conditions
            for (int i = 0; i < ConditionsTermsList.ConditionArray.Length; i++)
            {
                // Each term present in the strain's conditions adds one to its slot, so a strain
                // counts at most once per term. InitializeVariables must have sized the arrays
                // first.
                if (strain.conditions.Contains(ConditionsTermsList.ConditionArray[i]))
                {
                    Conditionslist[i] = Conditionslist[i] + 1;

                }
            }

            // symptoms
            for (int i = 0; i < SymptomsTermsList.SymptomArray.Length; i++)
            {
                if (strain.symptoms.Contains(SymptomsTermsList.SymptomArray[i]))
                {
                    Symptomslist[i] = Symptomslist[i] + 1;
                }
            }

            // effects
            for (int i = 0; i < EffectsTermsList.EffectsArray.Length; i++)
            {
                if (strain.effects.Contains(EffectsTermsList.EffectsArray[i]))
                {
                    Effectslist[i] = Effectslist[i] + 1;
                }
            }

            // strain Type
            for (int i = 0; i < StrainTypeTermsList.StrainTypeArray.Length; i++)
            {
                // The strain type is matched against straininfo.
                if (strain.straininfo.Contains(StrainTypeTermsList.StrainTypeArray[i]))
                {
                    Straintypelist[i] = Straintypelist[i] + 1;
                }
            }
            return true;
        }

        // initialize the arrays for the phase of extraction
        private static bool InitializeVariables()
        {
            // Arrays are sized from the term arrays, so index i of each tally lines up with term
            // i.
            Conditionslist = new int[ConditionsTermsList.ConditionArray.Length];
            Symptomslist = new int[SymptomsTermsList.SymptomArray.Length];
            Effectslist = new int[EffectsTermsList.EffectsArray.Length];
            Straintypelist = new int[StrainTypeTermsList.StrainTypeArray.Length];
            SortedCounter = new List<WACounterModel>();
            SortedStrainTypeCounter = new List<WACounterModel>();
            return true;
        }

        // take the existing strain information to suggest estimations for new strains
        public static async Task<bool> CalculatePreferences(List<StrainsModel> savedStrains)
        {
            // get strains with no shares or greater then 3
            List<StrainsModel> strainsToProcess = new List<StrainsModel>();

            // Keeps strains rated 3 or more and unrated ones with score 0; a strain rated 1 or 2
            // is left out of the tallies.
            foreach (StrainsModel strain in savedStrains)
            {
                if (strain.ratingscore >= 3 || strain.ratingscore == 0)
                {
                    strainsToProcess.Add(strain);
                }
            }
            if (!strainsToProcess.Any())
            {
                // Returns false without touching stored preferences when no strain qualifies.
                return false;
            }
            ExtractStrainInformation(strainsToProcess);
            var calculatedcounterfinished = CalculateStrainPreferenceCounter();
            while (!calculatedcounterfinished)
            {
                await Task.Delay(10);
            }

            // Replaces the stored tallies outright with the recount of these strains, with
            // strain-type entries last.
            List<WACounterModel> preferences = SortedCounter.Concat(SortedStrainTypeCounter).ToList();
            StrainPreferenceList = preferences.ToList();
            Preferences.Set("StrainPreferences", JsonConvert.SerializeObject(StrainPreferenceList));
            return true;
        }

    }
}
