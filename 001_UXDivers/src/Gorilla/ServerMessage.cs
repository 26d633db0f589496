/*
 * The payloads the server sends (JSON, lower-camel members as the player reads them) and the
 * wrapper the dispatch queue carries. Every payload names the target and sample data ids and the
 * server start time its issues belong to, and the files it reprocessed.
 */
namespace UXDivers.Gorilla
{
    /// <summary>
    /// What every server payload carries: ids, issues and the files processed for it.
    /// </summary>
    public class PayloadBase
    {
        public int targetId { get; set; }

        public int sampleDataId { get; set; }

        public long serverStartTime { get; set; }

        public Issue[] errors { get; set; }

        public Issue[] warnings { get; set; }

        /// <summary>
        /// Absolute paths of the files the server processed for this payload.
        /// </summary>
        public string[] processedFiles { get; set; }
    }

    /// <summary>
    /// The target (page or app) changed: its name, path and project.
    /// </summary>
    public class ChangePayload : PayloadBase
    {
        public string name { get; set; }

        public string path { get; set; }

        public string project { get; set; }
    }

    /// <summary>
    /// The current target's output: App.xaml, page XAML, preconditions, sample data, options and
    /// languages, each with a flag telling whether it changed.
    /// </summary>
    public class UpdatePayload : PayloadBase
    {
        public string xaml { get; set; }

        public bool xamlAffected { get; set; }

        public string appXaml { get; set; }

        public Precondition[] pre { get; set; }

        /// <summary>
        /// JSON of the sample data: { "bindingContext": ..., "cultures": { "es": ... } }.
        /// </summary>
        public string data { get; set; }

        public bool dataAffected { get; set; }

        /// <summary>
        /// JSON of <see cref="Options"/>.
        /// </summary>
        public string options { get; set; }

        public bool optionsAffected { get; set; }

        /// <summary>
        /// JSON array of <see cref="ResxLanguage"/>.
        /// </summary>
        public string resxData { get; set; }

        public bool resxAffected { get; set; }

        public bool isEmptyPage { get; set; }

        /// <summary>
        /// True when the server found the target in good order.
        /// </summary>
        public bool statusOk { get; set; }

        /// <summary>
        /// Errors and warnings the server holds for the target.
        /// </summary>
        public int issuesCount { get; set; }

        /// <summary>
        /// Names of the view models (or properties) that lack design-time data.
        /// </summary>
        public string[] dataWarns { get; set; }

        /// <summary>
        /// Assemblies the page needs that the player cannot load.
        /// </summary>
        public string[] bannedAssemblies { get; set; }
    }

    /// <summary>
    /// The change and the update of a target in one payload (answer of /api/target/output).
    /// </summary>
    public class CombinedPayload : UpdatePayload
    {
        public string name { get; set; }

        public string path { get; set; }

        public string project { get; set; }
    }

    /// <summary>
    /// Issues found by the server outside of an update.
    /// </summary>
    public class ReportIssesPayload : PayloadBase
    {
    }

    /// <summary>
    /// A server message waiting in the dispatch queue.
    /// </summary>
    public class ServerMessage
    {
        public ServerMessage(PayloadBase payload)
        {
            Payload = payload;
        }

        public PayloadBase Payload { get; private set; }
    }
}
