/*
 * JSON shapes for a text query sent to Dialogflow and for its reply. DialogQueryModel serializes
 * as {"queryInput":{"text":{"text":...,"languageCode":...}}} through its JsonProperty names. The
 * reply classes nest inside DialogResponseModel and bind by property name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
namespace elvotor.Model
{
    public class DialogQueryModel
    {
        [JsonProperty("queryInput")]
        public QueryInput QueryInput { get; set; }
    }
    public class QueryInput
    {
        [JsonProperty("text")]
        public Text Text { get; set; }
    }
    /// <summary>
    /// The request text is a single string plus a language code, unlike the nested
    /// DialogResponseModel.Text, which holds a list of strings.
    /// </summary>
    public class Text
    {
        [JsonProperty("text")]
        public string text { get; set; }
        [JsonProperty("languageCode")]
        public string languageCode { get; set; }
    }
    public class DialogResponseModel
    {
        /// <summary>
        /// Holds entity values extracted from the query; only symptoms is typed as strings, and the
        /// other lists are untyped objects.
        /// </summary>
        public class Parameters
        {
            public List<string> symptoms { get; set; }
            public List<object> flavors { get; set; }
            public List<object> conditions { get; set; }
            public List<object> effects { get; set; }
        }

        public class Intent
        {
            public string name { get; set; }
            public string displayName { get; set; }
            public bool isFallback { get; set; }
        }

        /// <summary>
        /// Its parameters are read into a free-form dictionary, so any key is accepted.
        /// </summary>
        public class OutputContext
        {
            public string name { get; set; }
            public int lifespanCount { get; set; }
            public Dictionary<string, object> parameters { get; set; }
        }

        public class QueryResult
        {
            public string queryText { get; set; }
            public string action { get; set; }
            public Parameters parameters { get; set; }
            public bool allRequiredParamsPresent { get; set; }
            public string fulfillmentText { get; set; }
            public List<FulfillmentMessage> fulfillmentMessages { get; set; }
            public List<OutputContext> outputContexts { get; set; }
            public Intent intent { get; set; }
            public double intentDetectionConfidence { get; set; }
            public string languageCode { get; set; }
        }

        /// <summary>
        /// Inside DialogResponseModel this nested Text shadows the top-level request Text, so
        /// FulfillmentMessage.text reads a list of strings.
        /// </summary>
        public class Text
        {
            public List<string> text { get; set; }
        }

        public class FulfillmentMessage
        {
            public Text text { get; set; }
        }

        public class AssistantResponse
        {
            public string responseId { get; set; }
            public QueryResult queryResult { get; set; }
            public WebhookStatus webhookStatus { get; set; }
            public string agentId { get; set; }
        }
        public class WebhookStatus
        {
            public string message { get; set; }
        }
    }
}
