using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Parse;
using elvotor;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using elvotor.Helpers;
using System.Collections;

namespace elvotor.Data
{
    /// <summary>
    /// Handles database processing for strains
    /// </summary>
    public static class ParseDatabase
    {
        /// <summary>
        /// List of strain data using Parse
        /// </summary>
        public static ObservableCollection<Grouping<string, StrainsModel>> GroupedList { get; private set; }

        /// <summary>
        /// List of strain data using Parse
        /// </summary>
        public static ObservableCollection<Grouping<object, StrainsModel>> GroupedList2 { get; private set; }

        // Get parse data for index using the lean one
        static StrainsModel FromParseIndexLEANObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["name"] ?? string.Empty,
                name2 = (string)po["name2"] ?? string.Empty,               
                image = (string)po["image"] ?? string.Empty,
            };

            item.Group = IdentifyFirstLetter(item.Shortname);

            // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
            // doses is populated when Notes is not null which conflicted with the populate doses function
            item.Notes = "";

            return item;
        }

        // gets strain data using the normal object and the lean one as well still for the QE search function
        static StrainsModel FromParseLEANObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["name"] ?? string.Empty,
                name2 = (string)po["name2"] ?? string.Empty,
                image = (string)po["image"] ?? string.Empty,

                // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
                // doses is populated when Notes is not null which conflicted with the populate doses function
                Notes = "",
            };

            return item;
        }

        static StrainsModel FromParseObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["name"] ?? string.Empty,
                name2 = (string)po["name2"] ?? string.Empty,
                straininfo = (string)po["straininfo"] ?? string.Empty,
                StrainType = (string)po["strain"] ?? string.Empty,
                generalInfo = (string)po["generalInfo"] ?? string.Empty,
                descriptionsource = (string)po["descriptionsource"] ?? string.Empty,
                image = (string)po["image"] ?? string.Empty,
                seedinfo = (string)po["seedinfo"] ?? string.Empty,
                description1 = (string)po["description1"] ?? string.Empty,
                description2 = (string)po["description2"] ?? string.Empty,
                description3 = (string)po["description3"] ?? string.Empty,
                description4 = (string)po["description4"] ?? string.Empty,
                description5 = (string)po["description5"] ?? string.Empty,
                description6 = (string)po["description6"] ?? string.Empty,
                description7 = (string)po["description7"] ?? string.Empty,
                description8 = (string)po["description8"] ?? string.Empty,
                description9 = (string)po["description9"] ?? string.Empty,
                conditions = (string)po["conditions"] ?? string.Empty,
                symptoms = (string)po["symptoms"] ?? string.Empty,
                effects = (string)po["effects"] ?? string.Empty,
                flavors = (string)po["flavors"] ?? string.Empty,
            };

            if(po.ContainsKey("version"))
            {
                item.version = Convert.ToInt32(po["version"]);
            }           

            if(item.conditions != "")
            {
                item.conditions = "Helps with the following condition(s): " + item.conditions;
                item.conditionsisvisible = "true";
            }
            else
            {
                item.conditionsisvisible = "false";
            }

            if (item.symptoms != "")
            {
                item.symptoms = "Helps relief the following symptom(s): " + item.symptoms;
                item.symptomsisvisible = "true";
            }
            else
            {
                item.symptomsisvisible = "false";
            }

            if (item.effects != "" )
            {
                item.effectsisvisible = "true";
            }
            else
            {
                item.effectsisvisible = "false";
            }


            if (item.flavors != "")
            {
                item.flavorsisvisible = "true";
            }
            else
            {
                item.flavorsisvisible = "false";
            }


            // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
            // doses is populated when Notes is not null which conflicted with the populate doses function
            item.Notes = "";            

            return item;
        }

        static StrainsModel FromIndexOilParseObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["name"] ?? string.Empty,
                name2 = (string)po["name2"] ?? string.Empty,
                straininfo = (string)po["straininfo"] ?? string.Empty,
                StrainType = (string)po["strain"] ?? string.Empty,
                generalInfo = (string)po["generalInfo"] ?? string.Empty,
                descriptionsource = (string)po["descriptionsource"] ?? string.Empty,
                image = (string)po["image"] ?? string.Empty,
                seedinfo = (string)po["seedinfo"] ?? string.Empty,
                description1 = (string)po["description1"] ?? string.Empty,
                description2 = (string)po["description2"] ?? string.Empty,
                description3 = (string)po["description3"] ?? string.Empty,
                description4 = (string)po["description4"] ?? string.Empty,
                description5 = (string)po["description5"] ?? string.Empty,
                description6 = (string)po["description6"] ?? string.Empty,
                description7 = (string)po["description7"] ?? string.Empty,
                description8 = (string)po["description8"] ?? string.Empty,
                description9 = (string)po["description9"] ?? string.Empty,
                conditions = (string)po["conditions"] ?? string.Empty,
                symptoms = (string)po["symptoms"] ?? string.Empty,
                effects = (string)po["effects"] ?? string.Empty,
                flavors = (string)po["flavors"] ?? string.Empty,
            };

            if (po.ContainsKey("version"))
            {
                item.version = Convert.ToInt32(po["version"]);
            }

            if (item.conditions != "")
            {
                item.conditions = "Helps with the following condition(s): " + item.conditions;
                item.conditionsisvisible = "true";
            }
            else
            {
                item.conditionsisvisible = "false";
            }

            if (item.symptoms != "")
            {
                item.symptoms = "Helps relief the following symptom(s): " + item.symptoms;
                item.symptomsisvisible = "true";
            }
            else
            {
                item.symptomsisvisible = "false";
            }

            if (item.effects != "")
            {
                item.effectsisvisible = "true";
            }
            else
            {
                item.effectsisvisible = "false";
            }


            if (item.flavors != "")
            {
                item.flavorsisvisible = "true";
            }
            else
            {
                item.flavorsisvisible = "false";
            }

            item.Group = IdentifyFirstLetter(item.Shortname);

            // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
            // doses is populated when Notes is not null which conflicted with the populate doses function
            item.Notes = "";

            return item;
        }

        
        // used for flavor search filter
        static StrainsModel flavorsObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["flavors"] ?? string.Empty,
                straininfo = (string)po["strain"] ?? string.Empty,
               
            };

            return item;
        }

        // For Strain Information Segments
        static List<StrainsModel> QuickFilter(ParseObject po, string filter )
        {
            var arrayListObj = (List<object>)po[filter];

            var items = new List<StrainsModel>();

            foreach (var item in arrayListObj)
            {
                var strainsModel = new StrainsModel();

                foreach (var pair in (Dictionary<string, object>)item)
                {
                    switch (pair.Key)
                    {
                        case "name2":
                            strainsModel.name2 = (string)pair.Value;
                            break;
                        case "name":
                            strainsModel.Shortname = (string)pair.Value;
                            break;
                        case "version":
                            strainsModel.version = Convert.ToInt32(pair.Value);
                            break;
                        case "image":
                            strainsModel.image = (string)pair.Value;
                            break;
                    }
                }

                items.Add(strainsModel);
            }

            return items;
        }

        // Get parse data for the conditions index
        static StrainsModel ConditionsDefinitionObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["Conditions"] ?? string.Empty,
                description1 = (string)po["Description"] ?? string.Empty,

                // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
                // doses is populated when Notes is not null which conflicted with the populate doses function
                Notes = "",
            };

            item.Group = IdentifyFirstLetter(item.Shortname);

            return item;
        }

        // Get parse data for searching conditions
        static StrainsModel SearchConditionsDefinitionObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["Conditions"] ?? string.Empty,
                straininfo = (string)po["Description"] ?? string.Empty,

                // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
                // doses is populated when Notes is not null which conflicted with the populate doses function
                Notes = "",
            };

            return item;
        }

        // Get parse data for the symptoms index
        static StrainsModel SymptomsDefinitionObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["Symptoms"] ?? string.Empty,
                description1 = (string)po["Description"] ?? string.Empty,

                // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
                // doses is populated when Notes is not null which conflicted with the populate doses function
                Notes = "",
            };

            item.Group = IdentifyFirstLetter(item.Shortname);

            return item;
        }

        // Get parse data for searching symptoms
        static StrainsModel SearchSymptomsDefinitionObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["Symptoms"] ?? string.Empty,
                description1 = (string)po["Description"] ?? string.Empty,
                // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
                // doses is populated when Notes is not null which conflicted with the populate doses function
                Notes = "",
            };

            return item;
        }

         // get parse data for the flavors index
        static StrainsModel FlavorsDefinitionObject (ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["flavors"] ?? string.Empty,
                // Added notes to avoid a problem on the suggested oil page where the Notes = null was blocking the data population of doses.
                // doses is populated when Notes is not null which conflicted with the populate doses function
                Notes = "",
            };

            item.Group = IdentifyFirstLetter(item.Shortname);

            return item;
        }

        static StrainsModel SearchFlavorsObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = (string)po["flavors"] ?? string.Empty, 
                Notes = "",
            };

            return item;
        }

        public static string IdentifyFirstLetter(string value)
        {
           
            return value.Length > 0 ? Convert.ToString(value.ToCharArray()[0]) : string.Empty;
        }

        public static string CapitalizeWords(string value)
        {
            char[] letters = value.ToCharArray();

            // Handle the first letter in the string.
            if (letters.Length >= 1)
            {
                if (char.IsLower(letters[0]))
                {
                    letters[0] = char.ToUpper(letters[0]);
                }
            }

            // Scan through the letters, checking for spaces.
            // ... Uppercase the lowercase letters following spaces.
            for (int i = 1; i < letters.Length; i++)
            {
                if (letters[i - 1] == ' ')
                {
                    if (char.IsLower(letters[i]))
                    {
                        letters[i] = char.ToUpper(letters[i]);
                    }
                }
            }

            // Return the new string.
            return new string(letters);
        }

        

        // get parse data for the recommended oils
        static StrainsModel FromParseRecommendedoilsObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = Convert.ToString(po["name"]) ,
                
            };

          
            return item;
        }

        // get data for the charts object
        static StrainsModel FromParseChartsObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = Convert.ToString(po["name"]),
                image = Convert.ToString(po["image"]),                
            };

            item.Group = IdentifyFirstLetter(item.Shortname);

            return item;
        }

        // get search data for the charts object
        static StrainsModel FromParseSearchChartsObject(ParseObject po)
        {
            var item = new StrainsModel
            {
                Shortname = Convert.ToString(po["name"]),
                image = Convert.ToString(po["image"]),
            };

            return item;
        }

        /// <summary>
        /// Handles the async database query for newly selected strain
        /// </summary>
        public static async Task<StrainsModel> SelectedStrainDataAsync()
        {
            var query = ParseObject.GetQuery("straindatabaseV5")
                                   .OrderBy("name")
                                   .WhereEqualTo("name2", suggestedoil.chosenstrain)
                                   .Limit(1000);

            var results = await query.FindAsync();

            StrainsModel strain = new StrainsModel();

            foreach (var result in results)
            {
                strain = FromParseObject(result);
            }

            return strain;
        }

        /// <summary>
        /// Handles the async database query for complete strain information
        /// </summary>
        public static async Task<StrainsModel> CompleteSelectedStrainDataAsync(string strainname)
        {
            var query = ParseObject.GetQuery("straindatabaseV5")
                                   .OrderBy("name")
                                   .WhereEqualTo("name2", strainname);
                                   

            var results = await query.FindAsync();

            StrainsModel strain = new StrainsModel();

            foreach (var result in results)
            {
                strain = FromParseObject(result);
            }

            return strain;
        }

        /// <summary>
        /// Handles the async database query for searching
        /// </summary>
        public static async Task<List<StrainsModel>> RefreshSingleOilDataAsync(string searchinfo)
        {

            searchinfo = searchinfo.ToLower();

            var query = ParseObject.GetQuery("straindatabaseV2LEAN")
                                   .OrderBy("name")
                                   .WhereContains("name2", searchinfo)
                                   .Limit(1000);

            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(FromParseLEANObject(result));
            }

            return items;
        }

        /// <summary>
        /// Handles the async database query for the strain index
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> RefreshIndexSingleOilDataAsync()
        {
            var query = ParseObject.GetQuery("straindatabaseV2LEAN")
                                   .OrderBy("name")
                                   .Limit(1000);

            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(FromParseIndexLEANObject(result));
            }

            GroupedList2 = new ObservableCollection<Grouping<Object, StrainsModel>>(items.GroupBy(Model =>
            {
                return Model.Group;
            }).Select(Group =>
            {
                return new Grouping<Object, StrainsModel>(Group);
            }));

            return GroupedList2;
        }

        /// <summary>
        /// Handles the async database query for searching
        /// </summary>
        public static async Task<List<StrainsModel>> RefreshCompleteSingleOilDataAsync(string searchinfo)
        {

            searchinfo = searchinfo.ToLower();

            var query = ParseObject.GetQuery("straindatabaseV5LEAN")
                                   .OrderBy("name")                                   
                                   .WhereContains("name2", searchinfo)
                                   .Limit(1000);

            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(FromParseLEANObject(result));
            }

            return items;
        }

        /// <summary>
        /// Handles the async database query for complete strain list
        /// </summary>
        public static async Task<ObservableCollection<StrainsModel>> GetCompleteIndexStrainListDataAsync(int index, int count)
        {

            var query = ParseObject.GetQuery("straindatabaseV5LEAN")
                        .OrderBy("name")
                        .Limit(count)
                        .Skip(index);
                        
            var results = await query.FindAsync();
            
            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(FromParseIndexLEANObject(result));
            }
            
            return new ObservableCollection<StrainsModel>(items);
        }

        /// <summary>
        /// Handles the async database query for filtering by strain type
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> straintypefilter(String straintype)
        {
            var query = ParseObject.GetQuery("straindatabaseV2LEAN")
                                   .OrderBy("name")
                                   .Limit(1000)
                                   .WhereEqualTo("strain", straintype);

            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(FromParseIndexLEANObject(result));
            }

            GroupedList2 = new ObservableCollection<Grouping<Object, StrainsModel>>(items.GroupBy(Model =>
            {
                return Model.Group;
            }).Select(Group =>
            {
                return new Grouping<Object, StrainsModel>(Group);
            }));

            return GroupedList2;
        }

        /// <summary>
        /// Handles the async database query for strains with the chosen flavor
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> RefreshIndexFlavorStrainDataAsync()
        {
            var query = ParseObject.GetQuery("flavors")
                                .WhereEqualTo("flavors", suggestedoil.chosenflavor)
                                .Limit(1000);

            var strainQuery = ParseObject.GetQuery("straindatabaseV2")
                                    .OrderBy("name")
                                   .Limit(1000);

            var results = await query.FindAsync();
            var strainResults = await strainQuery.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {                
                var flavor = flavorsObject(result);

                foreach (var strainResult in strainResults)
                {
                    var strain = FromIndexOilParseObject(strainResult);

                    if (flavor.straininfo == strain.name2)
                    {
                        items.Add(strain);
                    }
                }
            }   
            
            GroupedList2 = new ObservableCollection<Grouping<Object, StrainsModel>>(items.GroupBy(Model =>
            {
                return Model.Group;
            }).Select(Group =>
            {
                return new Grouping<Object, StrainsModel>(Group);
            }));

            return GroupedList2;
        }

        //conditionsdefinition

        /// <summary>
        /// Handles the async database query for the conditions index
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> IndexConditionsDataAsync()
        {
            var query = ParseObject.GetQuery("conditionsdefinition")
                                   .OrderBy("Conditions")
                                   .Limit(1000);

            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(ConditionsDefinitionObject(result));

                ConditionsDefinitionObject(result);
            }

            GroupedList2 = new ObservableCollection<Grouping<Object, StrainsModel>>(items.GroupBy(Model =>
            {
                return Model.Group;
            }).Select(Group =>
            {
                return new Grouping<Object, StrainsModel>(Group);
            }));

            return GroupedList2;
        }

        /// <summary>
        /// Handles the async database query for searching
        /// </summary>
        public static async Task<List<StrainsModel>> RefreshConditionDefinitionSearchDataAsync(string searchinfo)
        {
            searchinfo = searchinfo.ToUpper();

            var query = ParseObject.GetQuery("conditionsdefinition")
                                   .OrderBy("Conditions")
                                   .Limit(1000);
                                   

            var results = await query.FindAsync();          

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                var model = ConditionsDefinitionObject(result);

                if (model.Shortname.ToUpper().Contains(searchinfo))
                {
                    items.Add(model);
                }
            }

            return items;
        }

        /// <summary>
        /// Get strain Information for a selected condition
        /// </summary>
        public
            static async Task<List<StrainsModel>> findstrainforconditionsDataASync(string conditionname)
        {
          return QuickFilter( (await ParseObject.GetQuery("conditionsV2").Select(conditionname).FindAsync()).FirstOrDefault(), conditionname);
        }

        // symptomsdefinition

        /// <summary>
        /// Handles the async database query for searching
        /// </summary>
        public static async Task<List<StrainsModel>> RefreshSymptomsDefinitionSearchDataAsync(string searchinfo)
        {

            searchinfo = searchinfo.ToUpper();

            var query = ParseObject.GetQuery("symptomsdefinition")
                                   .OrderBy("Symptoms")
                                   .Limit(1000);


            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                var model = SearchSymptomsDefinitionObject(result);

                if (model.Shortname.ToUpper().Contains(searchinfo))
                {
                    items.Add(model);
                }
            }

            return items;
        }

        /// <summary>
        /// Handles the async database query for the symptoms index
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> IndexSymptomsDataAsync()
        {
            var query = ParseObject.GetQuery("symptomsdefinition")
                                   .OrderBy("Symptoms")
                                   .Limit(1000);

            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(SymptomsDefinitionObject(result));

                SymptomsDefinitionObject(result);
            }

            GroupedList2 = new ObservableCollection<Grouping<Object, StrainsModel>>(items.GroupBy(Model =>
            {
                return Model.Group;
            }).Select(Group =>
            {
                return new Grouping<Object, StrainsModel>(Group);
            }));

            return GroupedList2;
        }

        /// <summary>
        /// Get strain Information for a selected symptom
        /// </summary>
        public
            static async Task<List<StrainsModel>> findstrainforsymptomsDataASync(string symptomname)
        {
            return QuickFilter((await ParseObject.GetQuery("symptomsV2").Select(symptomname).FindAsync()).FirstOrDefault(), symptomname);
        }
               
        /// <summary>
        /// Handles the index database query for for searching the flavors list
        /// </summary>
        public static async Task<List<StrainsModel>> SearchFlavorsDataAsync(string searchinfo)
        {
            searchinfo = searchinfo.ToUpper();

            var query = ParseObject.GetQuery("flavorslist")
                                   .OrderBy("flavors")
                                   .Limit(1000);


            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                var model = SearchFlavorsObject(result);

                if (model.Shortname.ToUpper().Contains(searchinfo))
                {
                    items.Add(model);
                }
            }

            return items;
        }

        /// <summary>
        /// Handles the index database query for index flavors list
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> IndexFlavorsDataAsync()
        {
            var query = ParseObject.GetQuery("flavorslist")
                                   .OrderBy("flavors")
                                   .Limit(1000);

            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(FlavorsDefinitionObject(result));
            }

            GroupedList2 = new ObservableCollection<Grouping<Object, StrainsModel>>(items.GroupBy(Model =>
            {
                return Model.Group;
            }).Select(Group =>
            {
                return new Grouping<Object, StrainsModel>(Group);
            }));

            return GroupedList2;
        }

        // charts

        /// <summary>
        /// Handles the async database query for searching
        /// </summary>
        public static async Task<List<StrainsModel>> RefreshChartsDataAsync(string searchinfo)
        {
            searchinfo = searchinfo.ToUpper();

            var query = ParseObject.GetQuery("charts")
                                   .OrderBy("name")                                   
                                   .Limit(1000);


            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {                
                var model = FromParseSearchChartsObject(result);

                if (model.Shortname.ToUpper().Contains(searchinfo))
                {
                    items.Add(model);
                }
            }

            return items;
        }

        /// <summary>
        /// Handles the async database query for the charts index
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> RefreshIndexChartsDataAsync()
        {
            var query = ParseObject.GetQuery("charts")
                                   .OrderBy("name")                                   
                                   .Limit(1000);


            var results = await query.FindAsync();

            List<StrainsModel> items = new List<StrainsModel>();

            foreach (var result in results)
            {
                items.Add(FromParseChartsObject(result));
            }

            GroupedList2 = new ObservableCollection<Grouping<Object, StrainsModel>>(items.GroupBy(Model =>
            {
                return Model.Group;
            }).Select(Group =>
            {
                return new Grouping<Object, StrainsModel>(Group);
            }));

            return GroupedList2;
        }





        /// <summary>
        /// Handles the async database query for random strain
        /// </summary>
        public static async Task<StrainsModel> GetStrainOfDayAsync()
        {
            var randomIndex = new Random().Next(0, await ParseObject.GetQuery("straindatabaseV3").CountAsync());

            var query = ParseObject.GetQuery("straindatabaseV3")
                .OrderBy("name")
                .Skip(randomIndex);

            var results = await query.FindAsync();

            StrainsModel item = new StrainsModel();

            foreach (var result in results)
            {
                item = FromParseObject(result);
            }

            item.DateCreated = DateTime.Now;           

            return item;
        }


        /// <summary>
        /// Handles the async database query for strains of a given type
        /// </summary>
        public static async Task<List<StrainsModel>> GetDashboardStrainType(string straintype)
        {


            List<StrainsModel> Items = new List<StrainsModel>();

            var query = ParseObject.GetQuery("straindatabaseV3")
                                   .OrderBy("objectId")
                                   .WhereContains("strain", straintype)
                                   .Limit(10).WhereNotContainedIn("objectId", DashboardRecommendation.StrainDashboardList.Select(o => o.ObjectId));

            IEnumerable<ParseObject> results = new ParseObject[] { };
            try
            {
                results = await query.FindAsync();
            }
            catch { }

            //add new items to list to exclude from query
            if (results.Any())
            {
                DashboardRecommendation.StrainDashboardList = DashboardRecommendation.StrainDashboardList.Concat(results);
            }

            foreach (var result in results)
            {
                Items.Add(FromParseObject(result));
            }

            return Items;
        }

        /// <summary>
        /// Handles the async database query for random conditions
        /// </summary>
        public static async Task<List<StrainsModel>> GetDashboardConditionDataASync(string conditionname)
        {
            List<StrainsModel> Items = new List<StrainsModel>();

            var query = ParseObject.GetQuery("straindatabaseV3")
                .OrderBy("conditions")
                .WhereContains("conditions", conditionname)
                .Limit(10).WhereNotContainedIn("objectId",DashboardRecommendation.StrainDashboardList.Select(o => o.ObjectId));

            IEnumerable<ParseObject> results = new ParseObject[] { };
            try
            {
                results = await query.FindAsync();
            }
            catch { }

            //add new items to list to exclude from query
            if (results.Any())
            {
                DashboardRecommendation.StrainDashboardList = DashboardRecommendation.StrainDashboardList.Concat(results);
            }

            foreach (var result in results)
            {
                Items.Add(FromParseObject(result));
            }

            return Items;
        }

        /// <summary>
        /// Handles the async database query for random symptoms
        /// </summary>
        public static async Task<List<StrainsModel>> GetDashboardSymptomDataASync(string symptomname)
        {

            List<StrainsModel> Items = new List<StrainsModel>();

            var query = ParseObject.GetQuery("straindatabaseV3")
                .OrderBy("symptoms")
                .WhereContains("symptoms", symptomname)
                .Limit(10).WhereNotContainedIn("objectId", DashboardRecommendation.StrainDashboardList.Select(o => o.ObjectId));


            IEnumerable<ParseObject> results = new ParseObject[] { };
            try
            {
                 results = await query.FindAsync();
            }
            catch { }

            //add new items to list to exclude from query
            if (results.Any())
            {
                DashboardRecommendation.StrainDashboardList = DashboardRecommendation.StrainDashboardList.Concat(results);
            }

            foreach (var result in results)
            {
                Items.Add(FromParseObject(result));
            }

            return Items;
        }

        /// <summary>
        /// Handles the async database query for random effects
        /// </summary>
        public static async Task<List<StrainsModel>> GetDashboardEffectsDataASync(string effectname)
        {

            List<StrainsModel> Items = new List<StrainsModel>();

            var query = ParseObject.GetQuery("straindatabaseV3")
                .OrderBy("effects")
                .WhereContains("effects", effectname)
                .Limit(10).WhereNotContainedIn("objectId", DashboardRecommendation.StrainDashboardList.Select(o => o.ObjectId));


            IEnumerable<ParseObject> results = new ParseObject[] { };
            try
            {
                results = await query.FindAsync();
            }
            catch { }

            //add new items to list to exclude from query
            if (results.Any())
            {
                DashboardRecommendation.StrainDashboardList = DashboardRecommendation.StrainDashboardList.Concat(results);
            }

            foreach (var result in results)
            {
                Items.Add(FromParseObject(result));
            }

            return Items;
        }

        /// <summary>
        /// Handles the async database query for strains matching the chosen effects, conditions, symptoms and strain type
        /// </summary>
        public static async Task<List<StrainsModel>> FilteredStrainList( List<string>effects, List<string>conditions, List<string> symptoms, string straintype)
        {

            List<StrainsModel> Items = new List<StrainsModel>();
            var query = ParseObject.GetQuery("straindatabaseV3").Limit(2000);

            if (effects.Any()) { query = query.WhereExists("effects");}                
            if (conditions.Any()) {query = query.WhereExists("conditions");  }                
            if (symptoms.Any()) { query = query.WhereExists("symptoms"); }
            if (!String.IsNullOrEmpty(straintype)) { query = query.WhereContains("strain", straintype); }

            IEnumerable<ParseObject> results = new ParseObject[] { };
            List<ParseObject> matchingResults = new List<ParseObject>();

            try
            {
                results = await query.FindAsync();

                foreach (var item in results)
                {
                    // filter data manually
                    if (
                        effects.All(effect => item.Get<string>("effects").Contains(effect))
                        &&
                        conditions.All(condition => item.Get<string>("conditions").Contains(condition))
                        &&
                        symptoms.All(symptom => item.Get<string>("symptoms").Contains(symptom))

                       )
                    {
                        matchingResults.Add(item);
                    }
                    
                }
            }
            catch (Exception)
            { }




            foreach (var result in matchingResults)
            {
                Items.Add(FromParseObject(result));
            }

            return Items;
        }

       
        // Search complementing tab content
        /// <summary>
        /// Handles the async database query for searching conditions, symptoms and strains in one handy function 
        /// </summary>
        public static async Task<ObservableCollection<Grouping<Object, StrainsModel>>> GetConditionsSymptomsStrains(string keyword)
        {
            string uppercaseKeyword = keyword.ToUpper();

            var symptomQuery = ParseObject.GetQuery("symptomsdefinition")
                                   .OrderBy("Symptoms")
                                   .Limit(1000);

            var conditionQuery = ParseObject.GetQuery("conditionsdefinition")
                                    .OrderBy("Conditions")
                                    .Limit(1000);

            var strainQuery = ParseObject.GetQuery("straindatabaseV5LEAN")
                                    .OrderBy("name")
                                    .WhereContains("name2", keyword?.ToLower())
                                    .Limit(1000);

            var symptomResults = await symptomQuery.FindAsync();
            var conditionResults = await conditionQuery.FindAsync();
            var strainResults = await strainQuery.FindAsync();


            List<StrainsModel> symptoms = new List<StrainsModel>();
            List<StrainsModel> conditions = new List<StrainsModel>();
            List<StrainsModel> strains = new List<StrainsModel>();

            foreach (var result in symptomResults)
            {
                var model = SymptomsDefinitionObject(result);

                if (model.Shortname.ToUpper().Contains(uppercaseKeyword))
                {
                    symptoms.Add(model);
                }
            }

            foreach (var result in conditionResults)
            {                
                var model = ConditionsDefinitionObject(result);

                if (model.Shortname.ToUpper().Contains(uppercaseKeyword))
                {
                    conditions.Add(model);
                }
            }

            foreach (var result in strainResults)
            {              
                strains.Add(FromParseIndexLEANObject(result));
            }

            var symptomGroup = symptoms.GroupBy(Model =>  {return "Symptoms";         }).Select(group =>  { return new Grouping<Object, StrainsModel>(group);});
            var conditionGroup = conditions.GroupBy(Model =>  { return "Conditions";      }).Select(group =>  { return new Grouping<Object, StrainsModel>(group);});
            var strainGroup = strains.GroupBy(Model =>  { return "Strains";        }).Select(group =>  { return new Grouping<Object, StrainsModel>(group);});

            
            var grouped = Concatenate(symptomGroup, conditionGroup, strainGroup);

            return new ObservableCollection<Grouping<object, StrainsModel>>(grouped);
        }
       
        // Strain filter
        public
            static async Task<List<StrainsModel>> FindStrainTypeStrains (string straintype)
        {
            return QuickFilter((await ParseObject.GetQuery("StrainType").Select(straintype).FindAsync()).FirstOrDefault(), straintype);

            
        }
        
        // Effect effect

        public
            static async Task<List<StrainsModel>> FindEffectsStrains(string effects)
        {
            return QuickFilter((await ParseObject.GetQuery("effectsV2").Select(effects).FindAsync()).FirstOrDefault(), effects);
            
        }

        public static IEnumerable<T> Concatenate<T>(params IEnumerable<T>[] lists) =>
        lists.SelectMany(x => x);

        public static List<T> ToList<T>(this ArrayList arrayList)
        {
            var list = new List<T>(arrayList.Count);
            foreach (T t in arrayList)
            {
                list.Add(t);
            }
            return list;
        }




    }
}
