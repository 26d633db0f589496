/*
 * Plain data record for one oil entry, mapped to JSON through Newtonsoft attributes and to an
 * SQLite table keyed by Shortname. The JsonProperty names decide the JSON keys, so a C# name such
 * as straininfo reads the JSON key strain. It carries text blocks, four tag fields with matching
 * visibility flags, and per-user data such as notes, group and rating.
 */
using System.Text.RegularExpressions;

using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using elvotor.Interfaces;
using Xamarin.Forms;
using SQLite;
using static elvotor.Constants;

using Xamarin.Essentials;
using static elvotor.RatingManager;
using elvotor.Helpers;

namespace elvotor
{
    public class OilsItem
    {
        /// <summary>
        /// Primary key for the SQLite table, so each Shortname maps to at most one row.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        [PrimaryKey]
        public string Shortname { get; set; }

        [JsonProperty(PropertyName = "nameraw")]
        public string Shortnameraw { get; set; }

        [JsonProperty(PropertyName = "name2")]
        public string name2 { get; set; }

        [JsonProperty(PropertyName = "strain")]
        public string straininfo { get; set; }

        [JsonProperty(PropertyName = "generalInfo")]
        public string generalInfo { get; set; }

        [JsonProperty(PropertyName = "descriptionsource")]
        public string descriptionsource { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string image { get; set; }

        [JsonProperty(PropertyName = "seedinfo")]
        public string seedinfo { get; set; }

        [JsonProperty(PropertyName = "description1")]
        public string description1 { get; set; }

        [JsonProperty(PropertyName = "description2")]
        public string description2 { get; set; }
        [JsonProperty(PropertyName = "description3")]
        public string description3 { get; set; }
        [JsonProperty(PropertyName = "description4")]
        public string description4 { get; set; }
        [JsonProperty(PropertyName = "description5")]
        public string description5 { get; set; }
        [JsonProperty(PropertyName = "description6")]
        public string description6 { get; set; }
        [JsonProperty(PropertyName = "description7")]
        public string description7 { get; set; }
        [JsonProperty(PropertyName = "description8")]
        public string description8 { get; set; }
        [JsonProperty(PropertyName = "description9")]
        public string description9 { get; set; }

        [JsonProperty(PropertyName = "conditions")]
        public string conditions { get; set; }
        [JsonProperty(PropertyName = "symptoms")]
        public string symptoms { get; set; }
        [JsonProperty(PropertyName = "effects")]
        public string effects { get; set; }
        [JsonProperty(PropertyName = "flavors")]
        public string flavors { get; set; }
        /// <summary>
        /// The visibility flags are typed as string, so any code reading them must compare text
        /// instead of booleans.
        /// </summary>
        [JsonProperty(PropertyName = "conditionsisvisible")]
        public string conditionsisvisible { get; set; }
        [JsonProperty(PropertyName = "symptomsisvisible")]
        public string symptomsisvisible { get; set; }
        [JsonProperty(PropertyName = "effectsisvisible")]
        public string effectsisvisible { get; set; }
        [JsonProperty(PropertyName = "flavorsisvisible")]
        public string flavorsisvisible { get; set; }

        /// <summary>
        /// Properties from here on have no JsonProperty attribute, so Newtonsoft uses their C#
        /// names as JSON keys.
        /// </summary>
        public string Notes { get; set; }
        public string Group { get; set; }
        /// <summary>
        /// These two are static, so one value is shared by every OilsItem instead of being stored
        /// per item.
        /// </summary>
        public static bool Reviewpopup { get; set; }
        public static string GuideObjectID { get; set; }
        public double ratingscore { get; set; }
        public bool ratingavailable { get; set; }

        public string AdUnitId { get; set; }
    }
}
