/*
 * Reply to a strain chat request, holding a thread id, the response text and a list of suggested
 * strain records. Each SuggestionObject is a flat strain record in which conditions, symptoms,
 * flavors and effects are single strings rather than lists. It also carries nine numbered
 * description fields alongside the image, seed and source text. Its lowercase property names bind
 * to JSON keys of the same name.
 */
using System.Collections.Generic;

namespace elvotor.Model
{
    public class StrainChatResponse
    {
        public string threadId { get; set; }
        public string responseText { get; set; }
        public List<SuggestionObject> suggestionObjects { get; set; }
    }

    public class SuggestionObject
    {
        public string objectId { get; set; }
        public string name { get; set; }
        public string name2 { get; set; }
        public string straininfo { get; set; }
        public string Hybrid { get; set; }
        public string strain { get; set; }
        public string generalInfo { get; set; }
        public string image { get; set; }
        public string description1 { get; set; }
        public string description2 { get; set; }
        public string description3 { get; set; }
        public string description4 { get; set; }
        public string description5 { get; set; }
        public string description6 { get; set; }
        public string description7 { get; set; }
        public string description8 { get; set; }
        public string description9 { get; set; }
        public string seedinfo { get; set; }
        public string descriptionsource { get; set; }
        public string conditions { get; set; }
        public string symptoms { get; set; }
        public string flavors { get; set; }
        public string effects { get; set; }
        public int version { get; set; }
        public bool existInDB { get; set; }
    }
}
