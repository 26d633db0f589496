// Stand-in of the recommendation function's search: the strains of the Parse data file whose name, conditions, symptoms, effects or flavors share words with the input.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace AssistantServer
{
    class StrainMatcher
    {
        static readonly string[] SearchedFields = { "name", "conditions", "symptoms", "effects", "flavors" };
        static readonly string[] SuggestionFields =
        {
            "objectId", "name", "name2", "straininfo", "strain", "generalInfo", "image",
            "description1", "description2", "description3", "description4", "description5",
            "description6", "description7", "description8", "description9",
            "seedinfo", "descriptionsource", "conditions", "symptoms", "flavors", "effects", "version"
        };

        readonly List<(JObject Strain, HashSet<string> Words)> strains;

        // The complete strain class of the data file, straindatabaseV5.
        public StrainMatcher(string dataFile)
        {
            var data = JObject.Parse(File.ReadAllText(dataFile));
            strains = ((data["straindatabaseV5"] as JArray) ?? new JArray())
                .OfType<JObject>()
                .Select(s => (s, new HashSet<string>(SearchedFields.SelectMany(f => Words((string)s[f])))))
                .ToList();
        }

        public (List<string> Words, List<JObject> Strains) Match(string input)
        {
            var inputWords = Words(input).Where(w => w.Length >= 3).Distinct().ToList();
            var scored = strains
                .Select(s => (s.Strain, Hits: inputWords.Where(w => s.Words.Any(v => Same(w, v))).ToList()))
                .Where(s => s.Hits.Count > 0)
                .OrderByDescending(s => s.Hits.Count)
                .ThenBy(s => (string)s.Strain["name"], System.StringComparer.Ordinal)
                .ToList();

            var suggestions = scored.Select(s => Suggestion(s.Strain)).ToList();
            return (scored.SelectMany(s => s.Hits).Distinct().ToList(), suggestions);
        }

        static JObject Suggestion(JObject strain)
        {
            var suggestion = new JObject();
            foreach (var field in SuggestionFields)
                if (strain[field] != null)
                    suggestion[field] = strain[field].DeepClone();
            suggestion["existInDB"] = true;
            return suggestion;
        }

        // Equal words, or one the start of the other when the shorter has 4 letters or more (sleep / sleepy, headache / headaches).
        static bool Same(string word, string other) =>
            word == other
            || (System.Math.Min(word.Length, other.Length) >= 4 && (word.StartsWith(other) || other.StartsWith(word)));

        static IEnumerable<string> Words(string text) =>
            Regex.Matches((text ?? "").Replace("'", ""), @"[\p{L}\p{N}]+").Select(m => m.Value.ToLowerInvariant());
    }
}
