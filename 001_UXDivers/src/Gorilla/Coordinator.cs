/*
 * Coordinates a Xamarin.Forms preview player with a design-time server through a single
 * process-wide instance. Initialize creates or refreshes that instance, shows the connection page
 * and may auto-connect. Connect resolves an IBackend, subscribes to its status, error and assembly
 * events, and registers handlers for the "targetChanged", "targetUpdated" and "issuesOccurred"
 * messages. Those handlers deserialize JSON into payloads and queue them on a DispatchQueue whose
 * callback, Dispatcher, routes each payload to target-change, target-update or issue processing.
 * Target updates rebuild options, App.xaml resources, precondition checks, the page, sample data
 * and languages, merge issues into the shared error and warning lists, and then show either a
 * status page or the page. A Disconnected status from the backend unsubscribes the handlers,
 * clears the issues and drops the backend so that a new Connect can run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Reflection;
using Newtonsoft.Json;
using Xamarin.Forms;
using UXDivers.Gorilla;
using UXDivers.Xaml;

namespace UXDivers.Gorilla {
    /// <summary>
    /// Main class for Gorilla SDK. Handles communication and proper coordination.
    /// </summary>
    public class Coordinator {
        /// <summary>
        /// Area and scope tags are written onto issues by CreateIssue. The scope decides whether an
        /// issue blocks display in CanShowCurrentPage and whether RemoveIssuePredicate drops it as
        /// stale: request and player scopes are tied to one target and data revision, while
        /// solution and server scopes count as general.
        /// </summary>
        internal const string AreaXaml = "Xaml";
        private const string AreaData = "Data";
        private const string AreaGral = "Gral";
        private const string ScopeRequest = "Req";
        private const string ScopeSolution = "Sol";
        private const string ScopeServer = "Ser";
        internal const string ScopePlayer = "Player";

        /// <summary>
        /// Keeps the text after the first comma of ContentPage's assembly-qualified name, trimmed.
        /// For "Ns.ContentPage, Asm, Version=x" the result is "Asm, Version=x", which is the
        /// assembly display name without the type.
        /// </summary>
        internal static readonly string FormsAssemblyName = typeof (ContentPage).AssemblyQualifiedName.Substring (typeof (ContentPage).AssemblyQualifiedName.IndexOf (',') + 1).Trim ();
        /// <summary>
        /// A fresh Guid per process run. It groups the "Status" and "Settings" menu options that
        /// Initialize registers with ActionManager.
        /// </summary>
        private static readonly Guid CoordinatorCategory = Guid.NewGuid ();

        /// <summary>
        /// The singleton. It is assigned only by Initialize, so Instance and IsInitialized stay
        /// null and false until the first Initialize call.
        /// </summary>
        private static Coordinator _instance;

        /// <summary>
        /// Guards the check-then-assign of _backend in Connect, so that two concurrent callers
        /// cannot both obtain a backend.
        /// </summary>
        object _connectLock = new object();

        /// <summary>
        /// Created in the constructor with Dispatcher as its callback. The three message handlers
        /// queue their deserialized payloads here, and Dispatcher then routes them to processing.
        /// </summary>
        readonly DispatchQueue _dispatchQueue;
        IAppConnector _app;
        Config _config;
        /// <summary>
        /// Filled lazily by GetKnownAssemblies and never reset afterwards, so a later Initialize
        /// with a different Config keeps the first computed list.
        /// </summary>
        System.Reflection.Assembly[] _knownAssemblies;

        readonly PageBuilder _pageBuilder;
        IJsonLoader _jsonLoader;
        IJsonInspector _jsonInspector;
        /// <summary>
        /// Rebuilt by UpdateTransformationPlan before each kind of XAML is transformed. A null
        /// value makes TransformXaml return its input unchanged.
        /// </summary>
        UXDivers.Xaml.TransformationPlan _transformPlan;
        UXDivers.Xaml.ITransformationManager _transform;

        /// <summary>
        /// Null while disconnected. It is set in Connect and cleared in BackendStatusChanged when
        /// the backend reports Disconnected, and a non-null value is what makes Connect refuse a
        /// second connection.
        /// </summary>
        IBackend _backend;
        Uri _currentServerAddress;
        /// <summary>
        /// Derived in Connect from the server address. The relative part starts with a slash, so it
        /// keeps scheme, host and port and replaces any path with "/image/".
        /// </summary>
        Uri _baseUri;
        string _currentAppXaml;
        string _currentPageXaml;
        Page _currentPage;
        /// <summary>
        /// Cached App.xaml dictionary. ShowCurrentPage applies it again before every display, so a
        /// rebuilt page still gets the application resources.
        /// </summary>
        ResourceDictionary _currentAppXamlResourceDictionary;
        /// <summary>
        /// Holds the "bindingContext" and "cultures" parts of the last sample data.
        /// UpdateSampleDataForCulture chooses between the default object and a culture-specific
        /// one.
        /// </summary>
        object _currentSampleData;
        object _currentSampleDataCultures;
        Options _currentOptions;
        ResxLanguage[] _currentLanguages;
        /// <summary>
        /// These lists are handed out directly by Errors and Warnings. ProcessMessageErrors appends
        /// to them, CleanupErrors prunes them, and a Disconnected status clears them.
        /// </summary>
        readonly List<Issue> _errors;
        readonly List<Issue> _warnings;
        /// <summary>
        /// Set to a new helper on every ProcessTargetUpdate. It is nulled on target change, on
        /// receipt of a "targetUpdated" message and on disconnect, so Recommendations can be null.
        /// </summary>
        FeatureDiscoveryHelper _recommendationHelper;
        /// <summary>
        /// True only right after ProcessTargetChanged has run CleanupErrors. The next CleanupErrors
        /// then skips the stale-issue pass and resets the flag.
        /// </summary>
        bool _targetJustChanged;
        string _targetName;
        string _targetPath;
        string _targetProject;

        /// <summary>
        /// Raised when the SDK is initialized.
        /// </summary>
        public static event EventHandler Initialized;
        /// <summary>
        /// Raised when the target is changed. New errors and warnings should be updated after the target changed to handle correctly file removal/renaming.
        /// </summary>
        public event EventHandler TargetChanged;
        /// <summary>
        /// Raised just before showing the connection page.
        /// </summary>
        public event EventHandler<EventArgs> BeforeShowConnectionPage;
        /// <summary>
        /// Raised soon after the target is verified as updated and loaded and before attempting to display the target.
        /// </summary>
        public event EventHandler TargetUpdatedLoaded;
        /// <summary>
        /// Raised after showing the connection page.
        /// </summary>
        public event EventHandler<EventArgs> AfterShowConnectionPage;
        /// <summary>
        /// Raised when a new target update request is about to be processed.
        /// </summary>
        public event EventHandler<EventArgs> TargetUpdateStarted;
        /// <summary>
        /// Raised just before the target visual tree is about to be displayed after a successful update. Not raised if target is not update.
        /// </summary>
        public event EventHandler<TargetUpdatedEventArgs> TargetUpdateBeforeVisualUpdate;
        /// <summary>
        /// Raised after target update process completed successfully.
        /// </summary>
        public event EventHandler<TargetUpdatedEventArgs> TargetUpdateCompleted;
        /// <summary>
        /// Raised when target update process gets cancelled due to exception while processing target update.
        /// </summary>
        public event EventHandler<EventArgs> TargetUpdateCancelled;
        /// <summary>
        /// Raised when the errors or warning list got updated. Not raised if a full refresh should occur.
        /// </summary>
        public event EventHandler<ProcessingIssuesOccurredEventArgs> ProcessingIssuesOccurred;
        /// <summary>
        /// Raised when communication status to the design time assets server application changes. Can be used to handle size changes and interested in 'connected' events.
        /// </summary>
        public event EventHandler<CommunicationStatusChangedEventArgs> CommunicationStatusChanged;
        /// <summary>
        /// Raised when a communication error occurs while in communication with the server application.
        /// </summary>
        public event EventHandler<CommunicationErrorEventArgs> CommunicationError;
        /// <summary>
        /// Raised when the preview player is about to transition to another overall state. Use this event to handle overall state changes of the interface.
        /// </summary>
        public event EventHandler<PlayerStatusChangedEventArgs> PlayerStatusChanged;
        /// <summary>
        /// Raised when communication channel connection is estabilished, but the server version is determined to be incompatible. In this case communication manager will disconnect automatically.
        /// </summary>
        public event EventHandler<IncompatibleServerEventArgs> IncompatibleServer;

        /// <summary>
        /// Raised when on application sleep event is caugth. In some platforms the communication will be suspeded during this time. The frozen/sleep state will vary depending on the platform.
        /// </summary>
        public event EventHandler<EventArgs> OnSleep;

        /// <summary>
        /// Raised when wake up comes under way. The device might not be yet fully awake and communication support verification will happen in the context of the player call backs (e.g. page appearing).
        /// </summary>
        public event EventHandler<EventArgs> OnWakeUp;

        /// <summary>
        /// Private, so the only way to get an instance is Initialize. The queue is bound to
        /// Dispatcher here, which is why queued server messages come back into this instance.
        /// </summary>
        private Coordinator (IAppConnector app, Config config) {
            _dispatchQueue = new DispatchQueue (Dispatcher);
            _app = app;
            _config = config;
            _pageBuilder = new PageBuilder ();
            _errors = new List<Issue>();
            _warnings = new List<Issue>();
        }

        /// <summary>
        /// Initialize the gorilla Preview SDK. Can call safely more than once. Note: Can call multiple times in order to update the application.
        /// </summary>
        public static void Initialize (IAppConnector app, Config config) {
            Logger.LogVerbose ("[Coordinator] Initialization started.");

            // Substitutes a default Config so that later reads of Config and its settings never
            // see null.
            config = config ?? new Config ();

            // The first call creates the instance. Later calls keep the existing backend, issue
            // lists, queue and cached assemblies, and only swap the app connector and the config.
            if (_instance == null) {
                _instance = new Coordinator (app, config);
            } else {
                _instance._app = app;
                _instance._config = config;
            }

            // Initialized is raised with the instance as sender and null arguments, before the
            // connection page is shown.
            if (Initialized != null)
                Initialized (_instance, null);

            // The connection page is shown on every Initialize call, including repeated ones made
            // while a page is already displayed.
            _instance.ShowConnectionPage ();

            // Auto-connect only applies when auto-discovery is off. A null most-likely address
            // skips it, and if a backend already exists Connect returns false, so a repeated
            // Initialize opens no second connection.
            if (_instance.Config.AutoConnect && !_instance.Config.AutoDiscovery) {
                var uri = _instance.Config.GetMostLikelyServerAddress ();
                if (uri != null) {
                    _instance.Connect (uri, false);
                }
            }

            if (Preferences.PreventAutoSleep) {
                DependencyService.Get<IDeviceSleep>().PreventAutoSleep();
            }

            // CultureManager gets the platform JSON loader. This throws GorillaCriticalException
            // if the platform has not registered an IJsonLoader.
            CultureManager.Initialize (_instance.JsonLoader);
            CultureManager.Instance.CultureChanged += _instance.CultureChangedHandler;

            // Each lambda reads _instance at call time, so the menu actions act on whatever
            // instance exists when they are chosen.
            ActionManager.AddMenuOption (CoordinatorCategory, "Status", o => _instance.RequestStatusUpdate ());
            ActionManager.AddMenuOption (CoordinatorCategory, "Settings", o => _instance.ShowSettings ());

            Logger.LogVerbose ("[Coordinator] Initialization completed.");
        }

        /// <summary>
        /// True only for the solution ("Sol") and server ("Ser") scopes. Request and player scoped
        /// issues are not general.
        /// </summary>
        internal static bool IsGeneralScope (string scope) {
            return scope == ScopeSolution || scope == ScopeServer;
        }

        /// <summary>
        /// Gets the Gorilla SDK preview runtime singleton.
        /// </summary>
        public static Coordinator Instance {
            get {
                return _instance;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the preview is initialized.
        /// </summary>
        public static bool IsInitialized {
            get {
                return _instance != null;
            }
        }

        /// <summary>
        /// Gets a value indicating wheter the application is 'auto sleeping' or going to sleep.
        /// </summary>
        public bool IsSleep { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the connection page is displayed.
        /// </summary>
        public bool IsConnectionPageDisplayed {
            get {
                // Reports false before any app connector is set rather than throwing.
                if (_app == null) return false;
                return _app.IsConnectionPageDisplayed ();
            }
        }

        /// <summary>
        /// Gets the current server address.
        /// </summary>
        public Uri CurrentServerAddress {
            get {
                return _currentServerAddress;
            }
        }

        /// <summary>
        /// Gets the base server URI for making status, image requests.
        /// </summary>
        public Uri BaseServerUri {
            get {
                return _baseUri;
            }
        }

        /// <summary>
        /// Gets the current target name.
        /// </summary>
        public string TargetName {
            get {
                return _targetName;
            }
        }

        /// <summary>
        /// Gets the current target path on file system. (If target is an app and not just a page it will be the .app folder).
        /// </summary>
        public string TargetPath {
            get {
                return _targetPath;
            }
        }

        /// <summary>
        /// Gets the current target project.
        /// </summary>
        public string TargetProject {
            get {
                return _targetProject;
            }
        }

        /// <summary>
        /// Gets the list of existing errors in the current target.
        /// </summary>
        public List<Issue> Errors {
            get {
                return _errors;
            }
        }

        /// <summary>
        /// Gets the list of existing warnings in the current target.
        /// </summary>
        public List<Issue> Warnings {
            get {
                return _warnings;
            }
        }

        /// <summary>
        /// Gets recommendations based on warnings and errors.
        /// </summary>
        public IUsageRecommendations Recommendations {
            get {
                return _recommendationHelper;
            }
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        public Config Config {
            get {
                return _config;
            }
        }

        /// <summary>
        /// Gets the current connection state.
        /// </summary>
        public BackendStatus CommunicationStatus {
            get {
                // A null backend is reported as Disconnected, because BackendStatusChanged drops
                // the backend once it reports that status.
                return _backend == null ? BackendStatus.Disconnected : _backend.Status;
            }
        }


        private PlayerVisualStatus _playerStatus;
        /// <summary>
        /// Gets the overall preview player status.
        /// </summary>
        public PlayerVisualStatus PlayerStatus {
            get {
                return _playerStatus;
            }
            // PlayerStatusChanged is raised only for a real change, with the previous and new
            // values. ProcessRuntimeException writes _playerStatus directly, so the switch to the
            // error page raises no event.
            internal set {
                if (_playerStatus != value) {
                    var prev = _playerStatus;
                    _playerStatus = value;
                    if (PlayerStatusChanged != null)
                        PlayerStatusChanged (this, new PlayerStatusChangedEventArgs (prev, value));
                }
            }
        }

        /// <summary>
        /// Resolved from DependencyService on first use and cached. It throws
        /// GorillaCriticalException when no platform implementation is registered, and it retries
        /// the lookup next time because nothing was cached.
        /// </summary>
        private IJsonLoader JsonLoader {
            get {
                if (_jsonLoader == null) {
                    _jsonLoader = DependencyService.Get<IJsonLoader> ();
                    if (_jsonLoader == null) {
                        throw new GorillaCriticalException (String.Format (SR.PlatformSpecificServiceNotFound, "JSONLoader"));
                    }
                }
                return _jsonLoader;
            }
        }

        /// <summary>
        /// Lazily resolved and cached in the same way as JsonLoader. Sample-data property lookups
        /// depend on it.
        /// </summary>
        private IJsonInspector JsonInspector {
            get {
                if (_jsonInspector == null) {
                    _jsonInspector = DependencyService.Get<IJsonInspector> ();
                    if (_jsonInspector == null) {
                        throw new GorillaCriticalException (String.Format (SR.PlatformSpecificServiceNotFound, "JSONInspector"));
                    }
                }
                return _jsonInspector;
            }
        }

        /// <summary>
        /// Lazily resolved and cached. It is needed only when a transformation plan exists, so
        /// previews with no client mappings never resolve it.
        /// </summary>
        private UXDivers.Xaml.ITransformationManager Transformation {
            get {
                if (_transform == null) {
                    _transform = DependencyService.Get<UXDivers.Xaml.ITransformationManager> ();
                    if (_transform == null) {
                        throw new GorillaCriticalException (String.Format (SR.PlatformSpecificServiceNotFound, "TransformationManager"));
                    }
                }
                return _transform;
            }
        }

        /// <summary>
        /// Does nothing but log when no app connector is set. Otherwise it awaits the app's alert
        /// with the OK caption.
        /// </summary>
        internal async Task DisplayInfoDialog (string title, string message) {
            Logger.LogVerbose ("[Coordinator] Display info dialog requested. Title '{0}'. Message '{1}'", title, message);
            if (_app != null) {
                await _app.DisplayAlert (title, message, SR.AlertOkCaption);
            }
            Logger.LogVerbose ("[Coordinator] Display info dialog done.");
        }

        /// <summary>
        /// Connect to the design time assets server application.
        /// </summary>
        /// <param name="serverAddress">The address of the server to connect to.</param>
        /// <param name="userRequested">Indicates if this connect request was made by the user.</param>
        /// <returns>True, if a new connection will be initiated; otherwise false (for example, if a connection is already in progress).</returns>
        public bool Connect (Uri serverAddress, bool userRequested) {
            Logger.LogVerbose ("[Coordinator] Connect requested to '{0}'. User requested='{1}'", serverAddress, userRequested);
            // A quick check outside the lock avoids locking for the common already-connected case.
            // The check is repeated inside the lock because another caller may have assigned
            // _backend in between.
            if (_backend != null) {
                return false;
            }
            lock (_connectLock)
            {
              if (_backend != null)
              {
                return false;
              }
              // The backend is assigned while the lock is still held. If the lookup returns null,
              // the field stays null and the next line throws, so a later Connect can try again.
              _backend = DependencyService.Get<IBackend>();
            }
            if (_backend == null) {
                throw new GorillaCriticalException (String.Format (SR.PlatformSpecificServiceNotFound, "Backend"));
            }

            // Subscribing before _backend.Connect means status changes raised during the connect
            // call already reach BackendStatusChanged.
            _backend.StatusChanged += BackendStatusChanged;
            _backend.ErrorOccurred += BackendErrorOccurred;
            _backend.KnownAssembliesRequested += BackendKnownAssembliesRequested;
            _backend.IncompatibleServer += IncompatibleServerVersionHandler;

            // Recorded before connecting, so every CommunicationStatusChangedEventArgs carries the
            // address of the attempted server.
            _currentServerAddress = serverAddress;
            _backend.Connect (serverAddress, _config.ForceTransports, userRequested);

            // Message routing: each handler deserializes its own JSON payload type and queues it
            // for Dispatcher.
            _backend.On<string> ("targetChanged", TargetChangedMessageHandler);
            _backend.On<string> ("targetUpdated", TargetUpdatedMessageHandler);
            _backend.On<string> ("issuesOccurred", IssuesOccurredMessageHandler);

            // Saving the address is best effort. A failure is logged and the connect still reports
            // true.
            if (_config.RememberLastConnectedServerAddress) {
                try {
                    Preferences.SetValue (Config.LastConnectedServerAddressKey, serverAddress.AbsoluteUri);
                } catch (Exception e) {
                    Logger.LogError (e, SR.UnableToStoreLastConnectedAddress);
                }
            }

            // For example, a server address whose path is "/api/" yields a base URI whose path is
            // "/image/" on the same host and port.
            _baseUri = new Uri (serverAddress, "/image/");

            Logger.LogVerbose ("[Coordinator] Connect completed'.");
            return true;
        }
        /// <summary>
        /// Turns AutoConnect off before disconnecting, so Initialize with this config does not
        /// reconnect on its own. The event is then forwarded with the backend's sender and
        /// arguments.
        /// </summary>
        private void IncompatibleServerVersionHandler (object sender, IncompatibleServerEventArgs e) {
            Logger.LogVerbose ("[Coordinator] Incompatible Server Version'.");
            _config.AutoConnect = false;
            Disconnect (false);
            if (IncompatibleServer != null) {
                IncompatibleServer (sender, e);
            }
        }

        /// <summary>
        /// Builds, once, the assembly list whose types are described to the server. Index 0 is
        /// always the Forms core assembly and index 1 the core library; configured entries follow,
        /// without those two and without repeats. For example, configured [A, core, A, B] allocates
        /// 6 slots, fills [core, mscorlib, A, B] and trims the array to 4.
        /// </summary>
        internal System.Reflection.Assembly[] GetKnownAssemblies () {
            if (_knownAssemblies == null) {
                Logger.LogVerbose ("[Comm] Processing list of known assemblies.");
                var configured = _config.KnownAssemblies;
                var core = FormsFacts.CoreAssembly;
                // The assembly that defines double stands in for the core runtime library.
                var mscorlib = typeof (double).GetTypeInfo ().Assembly;
                // Sized for the worst case of no skipped entries, then trimmed below if anything
                // was skipped.
                var knownAssemblies = new System.Reflection.Assembly[2 + configured.Length];
                knownAssemblies [0] = FormsFacts.CoreAssembly;
                knownAssemblies [1] = mscorlib;
                int size = 2;
                for (int i = 0; i < configured.Length; i++) {
                    var added = configured [i];
                    if (added != core && added != mscorlib) {
                        bool found = false;
                        // Duplicates are found by comparing with the earlier configured entries.
                        // An entry equal to core or mscorlib never reaches this check.
                        for (int j = 0; j < i; j++)
                            if (added == configured [j]) {
                                found = true;
                                break;
                            }

                        if (!found)
                            knownAssemblies [size++] = added;
                    }
                }
                // Trim only when something was skipped, so the array has no null tail slots for
                // the server response.
                if (size != knownAssemblies.Length) {
                    var tmp = new System.Reflection.Assembly[size];
                    Array.Copy (knownAssemblies, tmp, size);
                    knownAssemblies = tmp;
                }

                _knownAssemblies = knownAssemblies;
                Logger.LogVerbose ("[Comm] Ended processing list of known assemblies.");
            }
            return _knownAssemblies;
        }

        /// <summary>
        /// Answers the server's request with one entry per known assembly, in GetKnownAssemblies
        /// order. The first assembly is treated as Forms because GetKnownAssemblies places the core
        /// assembly at index 0. Any failure is logged and reported, AutoConnect is turned off and
        /// the connection is dropped rather than sending a partial answer.
        /// </summary>
        private void BackendKnownAssembliesRequested (object sender, BackendKnownAssembliesEventArgs e) {
            Logger.LogVerbose ("[Comm] Start known assemblies analysis.");
            try {
                GAssembly[] assemblies = null;
                string[] assembliesTypes = null;
                var serverKnownAssemblies = e.Assemblies;
                var knownAssemblies = GetKnownAssemblies ();
                for (int i = 0; i < knownAssemblies.Length; i++) {
                    var assembly = knownAssemblies [i];
                    ProcessKnownAssembly (assembly, i == 0, serverKnownAssemblies, ref assemblies, ref assembliesTypes);
                }
                Logger.LogVerbose ("[Comm] Ended known assemblies analysis.");
                // Both arrays are parallel, and a null type string means the server already has
                // types for that assembly and version.
                e.Respond (assemblies, assembliesTypes);
            } catch (Exception ex) {
                Logger.LogError (ex, "Context information request");
                UnhandledExceptionReporter.ReportException (SR.BuildingContextInformationResponseError, ex).Forget ();
                GorillaCriticalException.ElevateIfCritical (ex);
                _config.AutoConnect = false;
                Disconnect (false);
            }
        }

        /// <summary>
        /// The Forms image-property heuristic is tried first. If it does not match, the configured
        /// discriminator decides.
        /// </summary>
        private bool IsImagePropertyAnalyzerWithForms (System.Reflection.PropertyInfo info) {
            if (FormsFacts.IsFromsImagePropertyHeuristic (info)) {
                return true;
            }
            return IsImagePropertyAnalyzer (info);
        }
        private bool IsImagePropertyAnalyzer (System.Reflection.PropertyInfo info) {
            // False when there is no config or no discriminator. The discriminator is called only
            // when present.
            var discriminator = _config?.IsImagePropertyDiscriminator;
            return discriminator != null && discriminator (info);
        }

        /// <summary>
        /// Appends one entry to the parallel output arrays. Type extraction is skipped when the
        /// server already knows the assembly name and version. For Forms, the version is rebuilt
        /// from the inspector's result: the last element is the main version and the earlier ones
        /// are pre-release parts. For example ["p1","p2","v"] gives version "v" with pre-release
        /// ["p1","p2"], while a one-element result has none.
        /// </summary>
        private void ProcessKnownAssembly (System.Reflection.Assembly assembly, bool isForms, GAssemblySupport[] serverKnownAssemblies, ref GAssembly[] newLocalAssemblies, ref string[] newLocalAssembliesTypes) {
            var assemblyName = assembly.GetName ();
            var assemblyVersion = new GVersion (assemblyName.Version);
            Logger.LogVerbose ("[Comm] Before processing assembly {0} (ver: {1}).", assemblyName, assemblyVersion);
            bool hasTypeForAssembly = HasTypesForAssembly (assemblyName, assemblyVersion, serverKnownAssemblies);
            string assemblyTypes = null;
            if (!hasTypeForAssembly) {
                Logger.LogVerbose ("[Comm] Types not known for assembly {0}.", assemblyName);
                // Conditional binds looser than ||, so the Forms-aware analyzer is used when
                // either the heuristic setting is on or this is the Forms assembly, and the plain
                // config analyzer is used otherwise.
                var imagePropertyDiscriminator = this.Config.UseIsImagePropertyHeuristic || isForms ? (Func<PropertyInfo, bool>)IsImagePropertyAnalyzerWithForms : IsImagePropertyAnalyzer;
                // Data-template restrictions are computed only for the Forms assembly.
                var getRestriction = isForms ? (Func<Type, PropertyInfo, DataTemplateRestriction>)FormsFacts.GetRestriction : null;
                var state = new InspectorState (isForms, imagePropertyDiscriminator, getRestriction);
                Logger.LogVerbose ("[Comm] Before extracting types for assembly {0}.", assemblyName);
                assemblyTypes = AssemblyInspector.ExtractAssembly (assembly, state, true);
                if (isForms) {
                    bool isCore;
                    var formsVersion = state.GetFormsVersion (out isCore);
                    string[] preReleaseVersions = formsVersion.Length == 1 ? null : new string[formsVersion.Length - 1];
                    if (preReleaseVersions != null)
                        Array.Copy (formsVersion, preReleaseVersions, formsVersion.Length - 1);
                    assemblyVersion = new GVersion (formsVersion [formsVersion.Length - 1], preReleaseVersions, isCore);

                    // The server may know this Forms version even though it did not know the
                    // reflected assembly version. In that case the extracted types are dropped and
                    // only the corrected version is sent.
                    if (HasTypesForAssembly (assemblyName, assemblyVersion, serverKnownAssemblies))
                        assemblyTypes = null;
                }

                Logger.LogVerbose ("[Comm] After extracting types for assembly {0}.", assemblyName);
            } else {
                Logger.LogVerbose ("[Comm] Types known for assembly {0}.", assemblyName);
            }

            // The arrays grow by one slot on each call, copying the old contents, so the output
            // order matches the order of the calls.
            if (newLocalAssemblies == null) {
                newLocalAssemblies = new GAssembly[1];
                newLocalAssembliesTypes = new string[1];
            } else {
                var tmpA = new GAssembly[newLocalAssemblies.Length + 1];
                Array.Copy (newLocalAssemblies, tmpA, newLocalAssemblies.Length);
                newLocalAssemblies = tmpA;

                var tmpB = new string[newLocalAssembliesTypes.Length + 1];
                Array.Copy (newLocalAssembliesTypes, tmpB, newLocalAssembliesTypes.Length);
                newLocalAssembliesTypes = tmpB;
            }

            // The entry carries the possibly corrected Forms version, while name and full name
            // come from the reflected assembly.
            newLocalAssemblies [newLocalAssemblies.Length - 1] = new GAssembly (assemblyName.Name, assemblyVersion, assemblyName.FullName);
            newLocalAssembliesTypes [newLocalAssembliesTypes.Length - 1] = assemblyTypes;
        }

        /// <summary>
        /// Matches by simple name and asks the server entry whether it supports the version. A null
        /// server list means nothing is known, so types are always extracted.
        /// </summary>
        private static bool HasTypesForAssembly (AssemblyName assemblyName, GVersion assemblyVersion, GAssemblySupport[] serverKnownAssemblies) {
            if (serverKnownAssemblies != null) {
                for (int j = 0; j < serverKnownAssemblies.Length; j++) {
                    var knownAssemblySupport = serverKnownAssemblies [j];
                    if (knownAssemblySupport.name == assemblyName.Name && knownAssemblySupport.HasVersion (assemblyVersion)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Any backend error turns AutoConnect off. The error is wrapped in
        /// CommunicationErrorEventArgs with this coordinator as sender.
        /// </summary>
        private void BackendErrorOccurred (object sender, BackendErrorEventArgs e) {
            Logger.LogVerbose ("[Coordinator] Backend error occurred.");
            _config.AutoConnect = false;
            if (CommunicationError != null) {
                CommunicationError (this, new CommunicationErrorEventArgs (e));
            }
        }

        /// <summary>
        /// Runs as async void on each backend status change. On Connected it first awaits the check
        /// for pending exception reports, then raises the status event, then tries to load the
        /// current target. On Disconnected it unsubscribes, clears issues and recommendations, and
        /// nulls _backend so Connect can run again; it shows the connection page if that page is
        /// not already displayed.
        /// </summary>
        private async void BackendStatusChanged (object sender, BackendStatusChangedEventArgs e) {
            Logger.LogVerbose ("Backend statatus changed {0}", e.NewStatus);
            if (e.NewStatus == BackendStatus.Connected) {
                await UnhandledExceptionReporter.CheckForPendingExceptions ();
            }
            if (e.NewStatus == BackendStatus.Disconnected) {
                // Unsubscribes through the _backend field before it is nulled below. After that,
                // this instance no longer hears events from the old backend.
                _backend.ErrorOccurred -= BackendErrorOccurred;
                _backend.StatusChanged -= BackendStatusChanged;
                _backend.KnownAssembliesRequested -= BackendKnownAssembliesRequested;
                _backend.IncompatibleServer -= IncompatibleServerVersionHandler;
                _errors.Clear ();
                _warnings.Clear ();
                _recommendationHelper = null;
                _backend = null;

                if (!_app.IsConnectionPageDisplayed ()) {
                    ShowConnectionPage ();
                }

            }

            // Raised for every status, after the disconnect cleanup, so listeners already see
            // CommunicationStatus as Disconnected.
            if (CommunicationStatusChanged != null) {
                CommunicationStatusChanged (this, new CommunicationStatusChangedEventArgs (_currentServerAddress, e));
            }

            if (e.NewStatus == BackendStatus.Connected) {
                await TryLoadingTarget ();
            }
        }

        /// <summary>
        /// Asks the server for the current target output right after connecting. Processing is
        /// posted to the main thread: the target change always runs, and the update runs only when
        /// the payload carries an errors array that is empty. A null errors array skips the update.
        /// Exceptions thrown inside the posted delegate are not caught here.
        /// </summary>
        private async Task TryLoadingTarget () {
            Logger.LogVerbose ("[Coordinator] Try loading target.");
            try {
                CombinedPayload payload = null;

                payload = await _backend.Get<CombinedPayload> ("/api/target/output");

                if (payload != null) {
                    Device.BeginInvokeOnMainThread (delegate {
                        ProcessTargetChanged (payload.name, payload.path, payload.project, payload);
                        if (payload.errors != null && payload.errors.Length == 0) {
                            // The combined payload is passed both as the change payload and as the
                            // update payload, so its processed files and ids feed both
                            // CleanupErrors calls.
                            ProcessTargetUpdate (payload);
                        }
                    });
                }
            } catch (Exception ex) {
                Logger.LogError (ex, "Try loading target");
                ProcessRuntimeException (ex);
                GorillaCriticalException.ElevateIfCritical (ex);
            }
            Logger.LogVerbose ("[Coordinator] Try loading target completed.");
        }

        private void ShowConnectionPage () {
            Logger.LogVerbose ("[Coordinator] Show Connection Page.");

            // The status is set first, so PlayerStatusChanged fires before
            // BeforeShowConnectionPage.
            PlayerStatus = PlayerVisualStatus.ConnectionPage;

            if (BeforeShowConnectionPage != null)
                BeforeShowConnectionPage (this, null);

            // AfterShowConnectionPage is raised only when this call returns.
            DeviceExtensions.InvokeOnMainThreadWaitting (_app.PresentConnectionPage);

            if (AfterShowConnectionPage != null)
                AfterShowConnectionPage (this, null);

            Logger.LogVerbose ("[Coordinator] Show connection page completed.");
        }

        /// <summary>
        /// Disconnect from the design time assets server application.
        /// </summary>
        /// <param name="userRequested">Indicates if this disconnect request was made by the user.</param>
        public void Disconnect (bool userRequested) {
            Logger.LogVerbose ("[Coordinator] Disconnect requested (user requested {0}).", userRequested);

            // A user-requested disconnect turns AutoConnect off even when there is nothing to
            // disconnect, because this happens before the early return.
            if (userRequested) {
                _config.AutoConnect = false;
            }

            if (_backend == null || _backend.Status == BackendStatus.Disconnected) {
                return;
            }
            // Only asks the backend to disconnect. The state cleanup happens later in
            // BackendStatusChanged, when the backend reports Disconnected.
            _backend.Disconnect (userRequested);
            Logger.LogVerbose ("[Coordinator] Disconnect requested.");
        }

        /// <summary>
        /// Notify the coordinator that the app is about to go to sleep.
        /// </summary>
        public void Sleep () {
            Logger.LogVerbose ("[Coordinator] On Sleep.");
            try {
                // Sleep always turns AutoConnect off, and the finally block raises OnSleep even on
                // the early return when no connection exists.
                IsSleep = true;
                _config.AutoConnect = false;

                if (_backend == null || _backend.Status == BackendStatus.Disconnected) {
                    return;
                }
                Disconnect (false);
            } finally {
                Logger.LogVerbose ("[Coordinator] On Sleep completed.");
                if (OnSleep != null) {
                    OnSleep (this, null);
                }
            }
        }

        /// <summary>
        /// Notify the coordinator that the app is about to wake up. It will enable re-connection depending on the configuration.
        /// </summary>
        public void WakeUp () {
            Logger.LogVerbose ("[Coordinator] On WakeUp.");
            // Only clears the flag and raises OnWakeUp. Nothing here reconnects, and AutoConnect
            // stays off as Sleep left it.
            IsSleep = false;
            if (OnWakeUp != null) {
                OnWakeUp (this, null);
            }
            Logger.LogVerbose ("[Coordinator] On WakeUp completed.");
        }

        // Accessed by the player
        public async Task<bool> ReportError (string jsonReport) {
            // Returns false without calling anything when there is no backend.
            return _backend != null && await _backend.ReportError (jsonReport);
        }

        public async Task<bool> DumpLog (List<string> log) {
            return _backend != null && await _backend.DumpLog (log);
        }

        /// <summary>
        /// Gets a value indicating whether the current payload can be shown.
        /// </summary>
        public bool CanShowCurrentPage {
            get {
                // Needs a built page and no error scoped to a request or the player. Solution and
                // server scoped errors do not block showing the page.
                return _currentPage != null && !Errors.Any (iss => iss.scope == ScopeRequest || iss.scope == ScopePlayer);
            }
        }

        /// <summary>
        /// Requests that the player be switched to issues (errors and warning) status page.
        /// </summary>
        public void RequestStatusUpdate () {
            // Ignored while a status page is already shown. The page switch is posted to the main
            // thread, but the status is set at once, so the status can change before the page
            // visibly does.
            if (PlayerStatus == PlayerVisualStatus.StatusPage || PlayerStatus == PlayerVisualStatus.StatusPageWaitingIssuesFixes)
                return;
            Device.BeginInvokeOnMainThread (() => {
                _app.PresentStatusPage (true);
            });
            PlayerStatus = PlayerVisualStatus.StatusPage;
        }

        /// <summary>
        /// Requests that the player be switched to settings page.
        /// </summary>
        public void ShowSettings () {
            // Uses the same guard as RequestStatusUpdate and also records StatusPage, so while
            // settings are shown further RequestStatusUpdate and ShowSettings calls are ignored.
            if (PlayerStatus == PlayerVisualStatus.StatusPage || PlayerStatus == PlayerVisualStatus.StatusPageWaitingIssuesFixes)
                return;
            Device.BeginInvokeOnMainThread (() => {
                _app.PresentSettingsPage ();
            });
            PlayerStatus = PlayerVisualStatus.StatusPage;
        }

        private void CultureChangedHandler (object sender, CultureChangedEventArgs e) {
            // A culture change only rebinds sample data. The page is not rebuilt.
            UpdateSampleDataForCulture (e.Culture, e.IsDefault);
        }

        /// <summary>
        /// Picks the page from the current built page, or from the app's current page when nothing
        /// was built, and returns false only when neither exists. The default sample is used unless
        /// a non-default culture has its own entry under "cultures". The full name is tried first,
        /// then the part before the dash: "fr-CA" falls back to "fr". When no entry matches, the
        /// default stays.
        /// </summary>
        private bool UpdateSampleDataForCulture (string culture, bool isDefault) {
            var page = _currentPage;
            if (page == null) {
                page = _app.GetCurrentPage ();
                if (page == null)
                    return false;
            }
            var sample = _currentSampleData;
            if (sample != null) {
                Logger.LogVerbose ("[Coordinator] Assumming default sample data will be used.");
            }
            if (!isDefault && !String.IsNullOrEmpty (culture)) {
                var localSample = _currentSampleDataCultures;
                if (localSample != null) {
                    var localCultureSample = JsonInspector.GetProperty (localSample, culture);
                    if (localCultureSample == null) {
                        var dash = culture.IndexOf ('-');
                        if (dash != -1) {
                            localCultureSample = JsonInspector.GetProperty (localSample, culture.Substring (0, dash));
                        }
                    }
                    if (localCultureSample != null) {
                        sample = localCultureSample;
                    }
                } else {
                    Logger.LogVerbose ("[Coordinator] No culture specific sample data found.");
                }
            }
            // The binding context is assigned even when the sample is null, which clears any
            // earlier sample data from the page.
            page.BindingContext = sample;
            return true;
        }

        /// <summary>
        /// Present or re-presents current payload.
        /// </summary>
        public void ShowCurrentPage () {
            ShowCurrentPage (null);
        }
        /// <summary>
        /// Applies the cached App.xaml resources, binds culture-specific sample data to the
        /// unwrapped page, optionally wraps the page, and pushes the current languages. Any setup
        /// failure shows the error page, raises TargetUpdateCancelled and returns without
        /// displaying anything. Otherwise TargetUpdateBeforeVisualUpdate is raised and the app
        /// shows the page. The completion callback either handles the display exception or sets the
        /// Page status, raises TargetUpdateCompleted and runs the feature discovery assistant.
        /// </summary>
        private void ShowCurrentPage (FeatureDiscoveryHelper featureDiscovery) {
            Logger.LogVerbose ("[Coordinator] Show current page requested.");
            _app.SetAppXaml (_currentAppXamlResourceDictionary);
            var page = _currentPage;
            try {
                string lang;
                bool isDefault;
                CultureManager.Instance.GetCurrentLanguage (out lang, out isDefault);
                UpdateSampleDataForCulture (lang, isDefault);

                // Wrapping happens only when the preview options ask for it. A custom wrapper from
                // the config replaces the default NavigationPage.
                if (_currentOptions != null && _currentOptions.withinNavigationPage) {
                    Logger.LogVerbose ("[Coordinator] Wrapping page within navigation page.");
                    var wrapper = _config?.CustomPageWrapper;
                    if (wrapper != null) {
                        Logger.LogVerbose ("[Coordinator] Using custom page wrapper.");
                        page = wrapper (_currentPage);
                    } else {
                        page = new NavigationPage (_currentPage);
                    }
                }

                if (_currentLanguages != null) {
                    CultureManager.Instance.SetLanguages (_currentLanguages);
                }
            } catch (Exception ex) {
                Logger.LogError (ex, "Show current page / setup");
                ProcessRuntimeException (String.Format (SR.PageRenderingError, _currentPage?.GetType ().FullName, ex.Message), ex).Forget ();
                if (TargetUpdateCancelled != null) {
                    Logger.LogVerbose ("[Coordinator] Notifing TargetUpdateCancelled.");
                    TargetUpdateCancelled (this, null);
                }
                GorillaCriticalException.ElevateIfCritical (ex);
                return;
            }

            if (TargetUpdateBeforeVisualUpdate != null) {
                Logger.LogVerbose ("[Coordinator] Notifing TargetUpdateBeforeVisualUpdate.");
                // The event receives the page that will be displayed, which may be the wrapper
                // rather than _currentPage.
                TargetUpdateBeforeVisualUpdate (this, new TargetUpdatedEventArgs (page));
            }

            Logger.LogVerbose ("[Coordinator] About to display page.");
            // The callback gets a null exception on success. On failure it cancels the same way as
            // the setup failure above.
            _app.Show (page,
                async (ex) => {
                    if (ex != null) {
                        Logger.LogVerbose ("[Coordinator] Exception '{0}' occurred while displaying page.", ex.Message);
                        ProcessRuntimeException (String.Format (SR.PageRenderingError, _currentPage?.GetType ().FullName, ex.Message), ex).Forget ();
                        if (TargetUpdateCancelled != null) {
                            Logger.LogVerbose ("[Coordinator] Notifing TargetUpdateCancelled.");
                            TargetUpdateCancelled (this, null);
                        }
                        GorillaCriticalException.ElevateIfCritical (ex);
                        return;
                    }
                    PlayerStatus = PlayerVisualStatus.Page;
                    if (TargetUpdateCompleted != null) {
                        Logger.LogVerbose ("[Coordinator] Notifing TargetUpdateCompleted.");
                        TargetUpdateCompleted (this, new TargetUpdatedEventArgs (page));
                    }
                    if (featureDiscovery != null) {
                        Logger.LogVerbose ("[Coordinator] Invoking Feature Discovery Assistant.");
                        await featureDiscovery.Assist (_app);
                    }
                    Logger.LogVerbose ("[Coordinator] Display page completed");
                });
        }

        /// <summary>
        /// Routes queued messages by payload type, testing for an update first, then a target
        /// change, then an issue report. A payload of any other type is ignored.
        /// </summary>
        private void Dispatcher (ServerMessage message) {
            var payload = message.Payload as UpdatePayload;
            if (payload != null) {
                ProcessTargetUpdate (payload);
                return;
            }
            var target = message.Payload as ChangePayload;
            if (target != null) {
                ProcessTargetChanged (target.name, target.path, target.project, target);
                return;
            }
            var errors = message.Payload as ReportIssesPayload;
            if (errors != null) {
                ProcessIssuesOccurred (errors);
            }
        }

        /// <summary>
        /// Acts only while connected and only on a non-empty payload. Deserialization or queueing
        /// failures show the error page and are reported; unlike the target-updated handler, they
        /// are not passed to ElevateIfCritical.
        /// </summary>
        private async Task TargetChangedMessageHandler (string payloadValue) {
            Logger.LogVerbose ("[Coordinator] Target Changed Message received.");

            if (_backend.Status == BackendStatus.Connected && !String.IsNullOrEmpty (payloadValue)) {
                try {
                    var payload = JsonConvert.DeserializeObject<ChangePayload> (payloadValue);
                    await _dispatchQueue.Queue (new ServerMessage (payload));
                } catch (Exception ex) {
                    Logger.LogError (ex, "Target update deserialization");
                    ProcessRuntimeException (String.Format (SR.ParseTargetChangedPayloadError, ex.Message), ex).Forget ();
                }
            }
            Logger.LogVerbose ("[Coordinator] Target Changed Message completed.");
        }

        /// <summary>
        /// Stores the target identity, clears the default sample data and prunes issues with
        /// targetChanged set, so the next update keeps the issues that survived. Recommendations
        /// are dropped and TargetChanged is raised after the pruning, which lets listeners reread
        /// the lists.
        /// </summary>
        private void ProcessTargetChanged (string name, string path, string project, PayloadBase payload) {
            Logger.LogVerbose ("[Coordinator] Processing Target Changed.");
            _targetName = name;
            _targetPath = path;
            _targetProject = project;
            _currentSampleData = null;
            try {
                CleanupErrors (payload, true);
                _recommendationHelper = null;
                if (TargetChanged != null) {
                    Logger.LogVerbose ("[Coordinator] Notifing target changed.");
                    TargetChanged (this, null);
                }
            } catch (Exception ex) {
                Logger.LogError (ex, "Target update / Process Target");
                ProcessRuntimeException (String.Format (SR.ParseTargetChangedPayloadError, ex.Message), ex).Forget ();
                GorillaCriticalException.ElevateIfCritical (ex);
            }
            Logger.LogVerbose ("[Coordinator] Processing Target Changed completed.");
        }

        /// <summary>
        /// Unlike the other two handlers, this one does not check the connection status. A null
        /// deserialization result is skipped without queueing.
        /// </summary>
        private async Task IssuesOccurredMessageHandler (string payloadValue) {
            Logger.LogVerbose ("[Coordinator] Issues occurred message handler {0}.", payloadValue);

            if (!String.IsNullOrEmpty (payloadValue)) {
                try {
                    var issuesPayload = JsonConvert.DeserializeObject<ReportIssesPayload> (payloadValue);
                    if (issuesPayload != null) {
                        await _dispatchQueue.Queue (new ServerMessage (issuesPayload));
                    }
                } catch (Exception ex) {
                    Logger.LogError (ex, "Issues occurred deserialization");
                    ProcessRuntimeException (String.Format (SR.ParseIssuesMessagePayloadError, ex.Message), ex).Forget ();
                }
            }
            Logger.LogVerbose ("[Coordinator] Issues occurred message handler completed.");
        }

        /// <summary>
        /// Merges the reported issues. When the config asks for it, it switches to the status page
        /// that waits for fixes, unless a status page is already shown. The switch itself is posted
        /// to the main thread, while the status is updated immediately.
        /// </summary>
        private void ProcessIssuesOccurred (PayloadBase payload) {
            Logger.LogVerbose ("[Coordinator] Processing Issues occurred.");

            try {
                bool switchToErrorPage = false;
                bool errorOccurred = false;
                bool warnOccurred = false;
                ProcessMessageErrors (payload, out switchToErrorPage, out errorOccurred, out warnOccurred);

                if (switchToErrorPage) {
                    if (PlayerStatus != PlayerVisualStatus.StatusPageWaitingIssuesFixes && PlayerStatus != PlayerVisualStatus.StatusPage) {
                        Device.BeginInvokeOnMainThread (() => {
                            _app.PresentStatusPage (false);
                        });

                        PlayerStatus = PlayerVisualStatus.StatusPageWaitingIssuesFixes;
                    }
                    return;
                }
            } catch (Exception ex) {
                Logger.LogError (ex, "Issues occurred / Processing issues");
                ProcessRuntimeException (String.Format (SR.ParseTargetChangedPayloadError, ex.Message), ex).Forget ();

                GorillaCriticalException.ElevateIfCritical (ex);
            }
            Logger.LogVerbose ("[Coordinator] Processing Issues occurred completed.");
        }

        private async Task TargetUpdatedMessageHandler (string payloadValue) {
            Logger.LogVerbose ("[Coordinator] Target updated message handler.");

            if (_backend.Status == BackendStatus.Connected && !String.IsNullOrEmpty (payloadValue)) {
                try {
                    // Recommendations are dropped as soon as an update arrives, before it is
                    // parsed, so Recommendations is null until ProcessTargetUpdate creates a new
                    // helper.
                    _recommendationHelper = null;
                    var payload = JsonConvert.DeserializeObject<UpdatePayload> (payloadValue);
                    await _dispatchQueue.Queue (new ServerMessage (payload));
                } catch (Exception ex) {
                    Logger.LogError (ex, "Target update deserialization");
                    ProcessRuntimeException (String.Format (SR.ParseIssuesMessagePayloadError, ex.Message), ex).Forget ();
                    GorillaCriticalException.ElevateIfCritical (ex);
                }
            }
            Logger.LogVerbose ("[Coordinator] Target updated message handler completed.");
        }

        /// <summary>
        /// Returns the first client entry whose kind equals the config's client kind id, or null
        /// when there are no options, no clients or no match.
        /// </summary>
        private ClientSpecifics GetClientSpecifics () {
            if (_currentOptions != null && _currentOptions.clients != null) {
                foreach (var clientSpecifics in _currentOptions.clients) {
                    if (clientSpecifics.kind == Config.ClientKindId) {
                        return clientSpecifics;
                    }
                }
            }
            return null;
        }

        private enum TransformationContext {
            AppXaml,
            Precondition,
            PageXaml
        }

        /// <summary>
        /// Builds a one-stage plan applying the client's class mappings, or sets the plan to null
        /// when there are none. It is called before App.xaml, precondition and page XAML are
        /// transformed, so mapping changes from newly parsed options take effect within the same
        /// update.
        /// </summary>
        private void UpdateTransformationPlan (TransformationContext context) {
            var clientSpecific = GetClientSpecifics ();
            if (clientSpecific != null) {
                Logger.LogVerbose ("[Coordinator] Client specific configuration found.");
                var mappings = clientSpecific.mappings;
                if (mappings != null) {
                    Logger.LogVerbose ("[Coordinator] Creating Transformation plan to perform class mappings.");
                    _transformPlan = new UXDivers.Xaml.TransformationPlan ();
                    _transformPlan.AddStage ("Type Mapping", new[] { new ObjectMappingTransformation (mappings) }, -1);
                    return;
                }
            }
            Logger.LogVerbose ("[Coordinator] No client specific configuration found.");
            _transformPlan = null;
        }

        private string TransformXaml (string xaml) {
            // Reads the field once, so the plan used is the one present when the transform starts.
            var plan = _transformPlan;
            if (plan == null) {
                Logger.LogVerbose ("[Coordinator] No XAML transformation performed.");
                return xaml;
            }
            Logger.LogVerbose ("[Coordinator] About to perform XAML transformations.");
            return Transformation.Process (xaml, plan);
        }

        /// <summary>
        /// Applies one update payload in a fixed order: issue cleanup, options, App.xaml,
        /// preconditions and page, sample data, then languages. Each step's failure becomes a
        /// player-scoped error added to payload.errors instead of aborting the update. Those errors
        /// are merged afterwards and decide between the status page, an in-place data or language
        /// refresh, an empty page, and a full ShowCurrentPage. Options come first because the
        /// transformation plans built later read _currentOptions.
        /// </summary>
        private void ProcessTargetUpdate (UpdatePayload payload) {
            Logger.LogVerbose ("[Coordinator] Processing Target updated.");
            if (TargetUpdateStarted != null) {
                Logger.LogVerbose ("[Coordinator] Notifing TargetUpdateStarted.");
                TargetUpdateStarted (this, null);
            }

            Logger.LogVerbose ("[Coordinator] Setting up feature discovery assistant.");
            // A new helper per update, seeded with the payload's data warnings and banned
            // assemblies. It is published at once through Recommendations and is checked against
            // exceptions and the built page along the way.
            var featureDiscovery = new FeatureDiscoveryHelper (payload.dataWarns);
            featureDiscovery.AddAssemblies (payload.bannedAssemblies);
            _recommendationHelper = featureDiscovery;

            // Cleared once TargetUpdateCancelled has been raised for the status-page case, so a
            // later exception in this method does not raise it a second time.
            bool notifyTargetUpdatedCancelled = true;
            try {
                // Issues are pruned before this payload's issues are merged, so reprocessed files
                // and stale revisions do not linger next to fresh reports.
                CleanupErrors (payload);

                if (payload.optionsAffected) {
                    Logger.LogVerbose ("[Coordinator] Options affected {0}.", payload.options);
                    try {
                        // An empty options string clears the options. On a parse failure the
                        // previous options stay in effect.
                        if (!String.IsNullOrEmpty (payload.options)) {
                            _currentOptions = JsonConvert.DeserializeObject<Options> (payload.options);
                        } else {
                            _currentOptions = null;
                        }
                    } catch (Exception ex) {
                        Logger.LogError (ex, "Target Update / Parsing Options");
                        // AddRuntimeError returns a new array, so the result must be stored back
                        // in payload.errors to be merged later.
                        payload.errors = AddRuntimeError (payload.errors,
                            CreateIssue (String.Format (SR.PreviewOptionsDeserializationError, ex.Message), null, AreaData, ScopePlayer, payload.targetId));
                        UnhandledExceptionReporter.ReportException (String.Format (SR.PreviewOptionsDeserializationError, ex.Message), ex).Forget ();
                        GorillaCriticalException.ElevateIfCritical (ex);
                    }
                } else {
                    Logger.LogVerbose ("[Coordinator] Options not affected.");
                }

                if (!String.IsNullOrEmpty (payload.appXaml)) {
                    try {
                        Logger.LogVerbose ("[Coordinator] Before setting up App.xaml.");
                        UpdateTransformationPlan (TransformationContext.AppXaml);
                        // The XAML is loaded into a fresh dictionary and stored only after loading
                        // and applying succeed. A failed load leaves the previously cached
                        // dictionary in place.
                        _currentAppXaml = payload.appXaml;
                        var rd = new ResourceDictionary ();
                        _pageBuilder.XamlLoader.LoadResourceDictionary (rd, TransformXaml (_currentAppXaml));
                        _app.SetAppXaml (rd);
                        _currentAppXamlResourceDictionary = rd;
                        Logger.LogVerbose ("[Coordinator] After setting up App.xaml.");
                    } catch (Exception ex) {
                        Logger.LogError (ex, "Target Update / Setting up App.xaml");
                        string msg, definition;
                        BuildXamlLoadingExceptionHumanReadableMessage (ex, null, false, out msg, out definition);
                        payload.errors = AddRuntimeError (payload.errors,
                            CreateIssue (msg, definition, AreaXaml, ScopePlayer, payload.targetId));
                        UnhandledExceptionReporter.ReportException (msg, ex).Forget ();
                        featureDiscovery.CheckException (ex);
                        GorillaCriticalException.ElevateIfCritical (ex);
                    }
                } else {
                    // App.xaml was removed: clear the app resources and the cache, so
                    // ShowCurrentPage does not bring them back.
                    if (payload.xamlAffected) {
                        _app.SetAppXaml (null);
                        _currentAppXamlResourceDictionary = null;
                    }
                }

                // The page is rebuilt only when every precondition passes. Otherwise _currentPage
                // keeps the previously built page, and the precondition errors already in
                // payload.errors lead to the status page if the config asks for it.
                if (EvaluatePreconditions (payload.pre, payload, featureDiscovery)) {
                    if (!String.IsNullOrEmpty (payload.xaml)) {
                        try {
                            Logger.LogVerbose ("[Coordinator] Before building XAML Page.");
                            UpdateTransformationPlan (TransformationContext.PageXaml);
                            _currentPageXaml = payload.xaml;
                            // The error tracker gives the page builder access to this payload, so
                            // issues found while building the page end up in the same merge.
                            _currentPage = _pageBuilder.BuildXamlPage (TransformXaml (_currentPageXaml), new PayloadErrorTracker(payload));
                            Logger.LogVerbose ("[Coordinator] After building XAML Page.");
                            featureDiscovery.CheckPageStructure (_currentPage);
                        } catch (Exception ex) {
                            Logger.LogError (ex, "Target Update / Build XAML Page");
                            string msg, definition;
                            BuildXamlLoadingExceptionHumanReadableMessage (ex, null, false, out msg, out definition);
                            payload.errors = AddRuntimeError (payload.errors,
                                CreateIssue (msg, definition, AreaXaml, ScopePlayer, payload.targetId));
                            UnhandledExceptionReporter.ReportException (msg, ex).Forget ();
                            featureDiscovery.CheckException (ex);
                            GorillaCriticalException.ElevateIfCritical (ex);
                        }
                    }
                }

                if (payload.dataAffected) {
                    Logger.LogVerbose ("[Coordinator] Data affected, start processing it.");
                    try {
                        // The data JSON is expected to hold "bindingContext" and "cultures"
                        // properties. Empty data clears both, and a parse failure keeps the
                        // previous values.
                        if (!String.IsNullOrEmpty (payload.data)) {
                            Logger.LogVerbose ("[Coordinator] Before deserializing data.");
                            var objWithBindingContextAndCultures = JsonLoader.LoadObject (payload.data);
                            _currentSampleData = JsonInspector.GetProperty (objWithBindingContextAndCultures, "bindingContext");
                            _currentSampleDataCultures = JsonInspector.GetProperty (objWithBindingContextAndCultures, "cultures");
                            Logger.LogVerbose ("[Coordinator] After deserializing data.");
                        } else {
                            _currentSampleData = null;
                            _currentSampleDataCultures = null;
                        }
                    } catch (Exception ex) {
                        Logger.LogError (ex, "Target Update / Parsing Design time Data");
                        payload.errors = AddRuntimeError (payload.errors, CreateIssue (String.Format (SR.SampleDataDeserializationError, ex.Message), null, AreaData, ScopePlayer, payload.targetId));
                        UnhandledExceptionReporter.ReportException (String.Format (SR.SampleDataDeserializationError, ex.Message), ex).Forget ();
                        GorillaCriticalException.ElevateIfCritical (ex);
                    }
                } else {
                    Logger.LogVerbose ("[Coordinator] Data not affected.");
                }

                if (payload.resxAffected) {
                    Logger.LogVerbose ("[Coordinator] Resx affected.");
                    try {
                        // Empty resx data clears the languages, and a parse failure keeps the
                        // previous ones.
                        if (!String.IsNullOrEmpty (payload.resxData)) {
                            _currentLanguages = JsonConvert.DeserializeObject<ResxLanguage[]> (payload.resxData);
                        } else {
                            _currentLanguages = null;
                        }
                    } catch (Exception ex) {
                        Logger.LogError (ex, "Target Update / Parsing Resx");
                        payload.errors = AddRuntimeError (payload.errors, CreateIssue (String.Format (SR.PreviewResxDataDeserializationError, ex.Message), null, AreaData, ScopePlayer, payload.targetId));
                        UnhandledExceptionReporter.ReportException (String.Format (SR.PreviewResxDataDeserializationError, ex.Message), ex).Forget ();
                        GorillaCriticalException.ElevateIfCritical (ex);
                    }
                } else {
                    Logger.LogVerbose ("[Coordinator] Resx not affected.");
                }

                bool switchToErrorPage = false;
                bool errorOccurred = false;
                bool warnOccurred = false;
                // Merges both the server-reported issues and the runtime errors added above. The
                // flags depend on SwitchToStatusPageBehavior.
                ProcessMessageErrors (payload, out switchToErrorPage, out errorOccurred, out warnOccurred);

                if (switchToErrorPage) {
                    notifyTargetUpdatedCancelled = false;
                    if (TargetUpdateCancelled != null) {
                        Logger.LogVerbose ("[Coordinator] Notifing TargetUpdateCancelled.");
                        TargetUpdateCancelled (this, null);
                    }
                } else {
                    if (TargetUpdatedLoaded != null) {
                        Logger.LogVerbose ("[Coordinator] Notifing TargetUpdatedLoaded.");
                        TargetUpdatedLoaded (this, null);
                    }
                }

                // On a status page already, nothing more happens, and the page stays up until a
                // later update satisfies the switch-back rule below.
                if (switchToErrorPage) {
                    if (PlayerStatus != PlayerVisualStatus.StatusPageWaitingIssuesFixes && PlayerStatus != PlayerVisualStatus.StatusPage) {
                        Logger.LogVerbose ("[Coordinator] Switching to error page.");
                        _app.PresentStatusPage (false);

                        PlayerStatus = PlayerVisualStatus.StatusPageWaitingIssuesFixes;
                    }
                    return;
                }

                // While waiting for fixes, the config decides when to return to the page. Never
                // stays on the status page. ErrorsCleared needs a good status and zero errors in
                // this payload. ErrorAndWarningCleared needs an issue count of zero. Any other
                // value falls through to display.
                if (PlayerStatus == PlayerVisualStatus.StatusPageWaitingIssuesFixes) {
                    switch (_config.SwitchBackToPageBehavior) {
                        case SwitchBackToPageBehavior.Never:
                            return;
                        case SwitchBackToPageBehavior.ErrorsCleared:
                            if (!payload.statusOk || payload.errors.Length != 0)
                                return;
                            break;
                        case SwitchBackToPageBehavior.ErrorAndWarningCleared:
                            if (payload.issuesCount > 0)
                                return;
                            break;
                    }
                }

                if (payload.isEmptyPage) {
                    Logger.LogVerbose ("[Coordinator] Presenting empty page.");
                    _app.PresentEmptyPage ();
                } else if (!payload.xamlAffected && !payload.optionsAffected) {
                    if (payload.resxAffected) {
                        Logger.LogVerbose ("[Coordinator] Updating Resxs.");
                        if (_currentLanguages != null) {
                            CultureManager.Instance.SetLanguages (_currentLanguages);
                        }
                    }
                    if (payload.dataAffected) {
                        Logger.LogVerbose ("[Coordinator] Updating data.");
                        string lang;
                        bool isDefault;
                        CultureManager.Instance.GetCurrentLanguage (out lang, out isDefault);
                        UpdateSampleDataForCulture (lang, isDefault);
                    }
                } else {
                    Logger.LogVerbose ("[Coordinator] About to show the current page.");
                    // Only the full display path gets the feature discovery helper, and it runs
                    // its assistant after a successful display.
                    ShowCurrentPage (featureDiscovery);
                }

            } catch (Exception ex) {
                Logger.LogError (ex, "Target Update / Process Update");
                // An unexpected failure shows the error page without a message, and
                // TargetUpdateCancelled is raised only if the status-page path has not already
                // raised it.
                ProcessRuntimeException (ex);
                if (notifyTargetUpdatedCancelled && TargetUpdateCancelled != null) {
                    TargetUpdateCancelled (this, null);
                }

                GorillaCriticalException.ElevateIfCritical (ex);
            }
        }

        /// <summary>
        /// Finds a precondition's assembly by simple name, first the Forms core assembly, then the
        /// configured known assemblies. When neither matches, a player error advising to add the
        /// assembly to the known list is always recorded, even if Assembly.Load then succeeds. A
        /// load failure returns null, which callers treat as a failed precondition.
        /// </summary>
        private Assembly ResolvePreconditionAssembly (string assemblyName, Precondition precondition, UpdatePayload payload) {
            if (assemblyName == FormsFacts.CoreAssembly.GetName ().Name) {
                return FormsFacts.CoreAssembly;
            }
            foreach (var asm in _config.KnownAssemblies) {
                if (assemblyName == asm.GetName ().Name) {
                    return asm;
                }
            }
            var message = String.Format ("Failed verifing type precondition. Can't find assembly {0}.", assemblyName);
            var definition = String.Format ("Failed verifing type precondition. Can't find assembly {0}. Consider adding it to the known assembly list of the Config object passed to gorilla SDK during initialization.", assemblyName);
            payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, definition, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
            try {
                return Assembly.Load (new AssemblyName (assemblyName));
            } catch (Exception) {
                return null;
            }
        }

        /// <summary>
        /// Evaluates preconditions in order and stops at the first failure, because passed is part
        /// of the loop condition. A null list passes. Each failure adds a player error tied to the
        /// precondition's file. A type check reads the "TestObject" resource from the precondition
        /// XAML's page and requires it to be assignable to the expected type. Derived checks then
        /// require a named property to be non-null whenever the object is also of the given derived
        /// type.
        /// </summary>
        private bool EvaluatePreconditions (Precondition[] preconditions, UpdatePayload payload, FeatureDiscoveryHelper featureDiscovery) {
            bool passed = true;
            if (preconditions != null) {
                Logger.LogVerbose ("[Coordinator] About to evaluate preconditions.");
                // The plan is rebuilt here because the precondition XAML is transformed with the
                // same client mappings as page XAML.
                UpdateTransformationPlan (TransformationContext.Precondition);
                for (int i = 0; i < preconditions.Length && passed; i++) {
                    var precondition = preconditions [i];
                    // A precondition carrying a prebuilt issue fails without any evaluation, and
                    // that issue is added as is.
                    if (precondition.mustFail != null) {
                        payload.errors = AddRuntimeError (payload.errors, precondition.mustFail);
                        passed = false;
                    } else {
                        try {
                            BindableObject testPage = null;
                            if (precondition.xaml != null) {
                                testPage = _pageBuilder.BuildXamlPage (TransformXaml (precondition.xaml), new PayloadErrorTracker(payload));
                            }
                            var typeCheck = precondition.typeCheck;
                            if (typeCheck != null) {
                                Assembly asm = null;
                                TypeInfo expectedType = null;
                                try {
                                    asm = ResolvePreconditionAssembly (typeCheck.assembly, precondition, payload);
                                    if (asm != null) {
                                        expectedType = asm.GetType (precondition.typeCheck.typeName).GetTypeInfo ();
                                    } else {
                                        passed = false;
                                        // The unresolved assembly is also recorded with the
                                        // feature discovery helper, so recommendations can point
                                        // to it.
                                        featureDiscovery.AddAssembly (typeCheck.assembly);
                                    }
                                } catch (Exception ex) {
                                    Logger.LogError (ex, "Preconditions / Loading assemblies");
                                    var message = String.Format ("Failed verifing type precondition. Can't load type {0}.", typeCheck.typeName);
                                    var verboseMessage = String.Format ("Failed to load type {4}. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType ().FullName, ex.Message, ex.StackTrace, typeCheck.typeName);
                                    payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, verboseMessage, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                                    passed = false;
                                }
                                if (passed) {
                                    object value = null;
                                    TypeInfo actualType = null;
                                    try {
                                        // Any failure to read the "TestObject" resource ends up in
                                        // this catch, including a null test page when the
                                        // precondition has no XAML.
                                        value = ((VisualElement)testPage).Resources ["TestObject"];
                                        actualType = value.GetType ().GetTypeInfo ();
                                    } catch (Exception ex) {
                                        Logger.LogError (ex, "Preconditions / Getting TestObject type");
                                        var message = String.Format ("Failed verifying type precondition. Can't get test object ({0}).", precondition.typeCheck);
                                        var verboseMessage = String.Format ("Reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType ().FullName, ex.Message, ex.StackTrace);
                                        payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, verboseMessage, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                                        passed = false;
                                    }
                                    if (passed) {
                                        if (!expectedType.IsAssignableFrom (actualType)) {
                                            var message = String.Format ("Types do not match. Expecting a instance assignable from {0}, but found {1}.", precondition.typeCheck, value.GetType ().FullName);
                                            payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, null, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                                            passed = false;
                                        } else {
                                            var derivedChecks = precondition.derivedTypeChecks;
                                            if (derivedChecks != null && derivedChecks.Length > 0) {
                                                try {
                                                    for (int d = 0; d < derivedChecks.Length; d++) {
                                                        var derivedCheck = derivedChecks [d];
                                                        TypeInfo derivedTarget = null;
                                                        try {
                                                            // An unresolved derived assembly fails the
                                                            // precondition but does not break the loop, so the
                                                            // remaining derived checks still run. A null target
                                                            // is skipped below, and only exceptions break out.
                                                            asm = ResolvePreconditionAssembly (derivedCheck.derivedType.assembly, precondition, payload);
                                                            if (asm != null) {
                                                                derivedTarget = asm.GetType (derivedCheck.derivedType.typeName).GetTypeInfo ();
                                                            } else {
                                                                passed = false;
                                                                featureDiscovery.AddAssembly (derivedCheck.derivedType.assembly);
                                                            }
                                                        } catch (Exception ex) {
                                                            Logger.LogError (ex, "Preconditions / Resolving derived type");
                                                            var message = String.Format ("Failed to evaluate derived type specific precondition. Can't load type {0}.", derivedCheck.derivedType.typeName);
                                                            var verboseMessage = String.Format ("Failed to load type {4}. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType ().FullName, ex.Message, ex.StackTrace, derivedCheck.derivedType.typeName);
                                                            payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, verboseMessage, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                                                            passed = false;
                                                            break;
                                                        }
                                                        // A derived check applies only when the test object
                                                        // is an instance of that derived type. Objects of
                                                        // other types skip it without failing.
                                                        if (derivedTarget != null && derivedTarget.IsAssignableFrom (actualType)) {
                                                            try {
                                                                // GetRuntimeProperty returns null for an unknown
                                                                // property name, so a missing property fails in
                                                                // GetValue and is reported by the catch below.
                                                                var propInfo = value.GetType ().GetRuntimeProperty (derivedCheck.notEmptyPropertyName);
                                                                var propValue = propInfo.GetValue (value);
                                                                if (propValue == null) {
                                                                    var message = String.Format ("{0}.{1} property can't be empty.", derivedCheck.derivedType.typeName, derivedCheck.notEmptyPropertyName);
                                                                    payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, null, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                                                                    passed = false;
                                                                }
                                                            } catch (Exception ex) {
                                                                Logger.LogError (ex, "Preconditions / Checking non empty property");
                                                                var message = String.Format ("Failed evaluate derived type specific precondition. Error resolving property {0}.", derivedCheck.notEmptyPropertyName);
                                                                var verboseMessage = String.Format ("Failed resolving property {4}. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType ().FullName, ex.Message, ex.StackTrace, derivedCheck.notEmptyPropertyName);
                                                                payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, verboseMessage, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                                                                passed = false;
                                                                break;
                                                            }
                                                        }
                                                    }
                                                } catch (Exception ex) {
                                                    Logger.LogError (ex, "Preconditions / Derived checks");
                                                    var message = String.Format ("Failed to evaluate derived type specific precondition.");
                                                    var verboseMessage = String.Format ("Failed to evaluate derived type specific precondition. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, ex.GetType ().FullName, ex.Message, ex.StackTrace);
                                                    payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, verboseMessage, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                                                    passed = false;
                                                    GorillaCriticalException.ElevateIfCritical (ex);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        } catch (Exception ex) {
                            Logger.LogError (ex, "Preconditions");
                            string message, definition;
                            BuildXamlLoadingExceptionHumanReadableMessage (ex, precondition.fileName, true, out message, out definition);
                            payload.errors = AddRuntimeError (payload.errors, CreateIssue (message, definition, AreaXaml, ScopePlayer, payload.targetId, precondition.absolutePath));
                            passed = false;

                            UnhandledExceptionReporter.ReportException (message, ex).Forget ();
                            featureDiscovery.CheckException (ex);
                            GorillaCriticalException.ElevateIfCritical (ex);
                        }
                    }
                }
                Logger.LogVerbose ("[Coordinator] Precondition evaluation completed.");
            }
            return passed;
        }

        private static void BuildXamlLoadingExceptionHumanReadableMessage (Exception exception, string fileName, bool fromPre, out string summary, out string detail) {
            Exception inner = exception;
            if (exception is TargetInvocationException) {
                if (exception.InnerException != null && exception.InnerException is TargetInvocationException) {
                    BuildXamlLoadingExceptionHumanReadableMessage (exception.InnerException, fileName, fromPre, out summary, out detail);
                    return;
                }
                inner = exception.InnerException;
            }
            if (inner == null) {
                summary = "Unkown error occurred while loading XAML";
                detail = "Error loading XAML. The reported error is a generic wrapper exception TargetInvocationException.";
            } else {
                summary = String.Format (fromPre ? "XAML: {0} [pre]" : "XAML: {0}", inner.Message);
                detail = String.Format ("Error loading XAML{4}. The reported error: {0} {1}:{2}{0}{3}", Environment.NewLine, inner.GetType ().FullName, inner.Message, inner.StackTrace, fromPre ? " [pre]" : String.Empty);
            }
            if (fileName != null) {
                summary = String.Format ("{0} ({1})", summary, fileName);
            }
        }

        /// <summary>
        /// The first pass always removes issues located in files the payload reports as
        /// reprocessed, since their issues come again with this payload. The second pass removes
        /// stale revisions, but is skipped right after a target change, whose own cleanup set the
        /// flag. Each call then stores its own targetChanged value, so the skip lasts exactly one
        /// call.
        /// </summary>
        private void CleanupErrors (PayloadBase payload, bool targetChanged = false) {
            Logger.LogVerbose ("[Coordinator] Performing previous errors.");
            _errors.RemoveAll (issue => CheckIfFileReprocessedPredicate (issue, payload));
            _warnings.RemoveAll (issue => CheckIfFileReprocessedPredicate (issue, payload));

            if (!_targetJustChanged) {
                _errors.RemoveAll (issue => RemoveIssuePredicate (issue, payload));
                _warnings.RemoveAll (issue => RemoveIssuePredicate (issue, payload));
            }
            _targetJustChanged = targetChanged;
        }

        /// <summary>
        /// Only issues with a position can match, and files are compared with ordinal string
        /// equality.
        /// </summary>
        private static bool CheckIfFileReprocessedPredicate (Issue issue, PayloadBase payload) {
            if (issue.position != null) {
                var file = issue.position.file;
                foreach (var processed in payload.processedFiles) {
                    if (String.Equals (file, processed)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Issues from another server run are always stale. Request and player scoped issues are
        /// also stale once the payload's target id or sample data id is newer. For example, a
        /// player issue with target id 4 is removed by a payload with target id 5, while a solution
        /// scoped issue with the same ids is kept.
        /// </summary>
        private static bool RemoveIssuePredicate (Issue issue, PayloadBase payload) {
            if (issue.serverStartTime != payload.serverStartTime) {
                return true;
            }
            return (issue.targetId < payload.targetId && (issue.scope == ScopeRequest || issue.scope == ScopePlayer))
            || (issue.sampleDataId < payload.sampleDataId && (issue.scope == ScopeRequest || issue.scope == ScopePlayer));
        }

        /// <summary>
        /// Stamps every reported issue with the payload's server start time, target id and sample
        /// data id, which RemoveIssuePredicate later compares. New issues are added only if
        /// List.Contains does not find them, so duplicates follow Issue's equality. Errors request
        /// the status page unless the behavior is Never; warnings request it only for
        /// OnErrorOrWarning. With Never, errors are still merged but no ProcessingIssuesOccurred
        /// event is raised.
        /// </summary>
        private void ProcessMessageErrors (PayloadBase payload, out bool switchToErrorPage, out bool errorOccurred, out bool warningOccurred) {
            switchToErrorPage = false;
            errorOccurred = false;
            warningOccurred = false;

            if (payload.errors != null) {
                if (payload.errors.Length > 0 && _config.SwitchToStatusPageBehavior != SwitchStatusPageBehavior.Never) {
                    switchToErrorPage = true;
                    errorOccurred = true;
                }
                foreach (var error in payload.errors) {
                    error.serverStartTime = payload.serverStartTime;
                    error.targetId = payload.targetId;
                    error.sampleDataId = payload.sampleDataId;
                    if (!_errors.Contains (error)) {
                        _errors.Add (error);
                    }
                }
            }
            if (payload.warnings != null) {
                if (payload.warnings.Length > 0 && _config.SwitchToStatusPageBehavior == SwitchStatusPageBehavior.OnErrorOrWarning) {
                    switchToErrorPage = true;
                    warningOccurred = true;
                }
                foreach (var warning in payload.warnings) {
                    warning.serverStartTime = payload.serverStartTime;
                    warning.targetId = payload.targetId;
                    warning.sampleDataId = payload.sampleDataId;
                    if (!_warnings.Contains (warning)) {
                        _warnings.Add (warning);
                    }
                }
            }
            if (errorOccurred || warningOccurred) {
                // Passes only this payload's issues and always flags a full refresh.
                NotifyProcessingIssuesOccurred (payload.errors, payload.warnings, true);
            }
        }

        private void NotifyProcessingIssuesOccurred (Issue[] newErrors, Issue[] newWarnings, bool fullRefresh) {
            if (ProcessingIssuesOccurred != null) {
                ProcessingIssuesOccurred (this, new ProcessingIssuesOccurredEventArgs (newErrors, newWarnings, fullRefresh));
            }
        }

        /// <summary>
        /// The position is set only when a file path is given. Server start time and sample data id
        /// keep their defaults until ProcessMessageErrors stamps the merged issue.
        /// </summary>
        internal static Issue CreateIssue (string summary, string message, string area, string scope, int targetId, string absolutePath = null) {
            return new Issue () {
                summary = summary,
                message = message,
                area = area,
                scope = scope,
                targetId = targetId,
                position = absolutePath == null ? null : new Position () { file = absolutePath }
            };
        }

        /// <summary>
        /// Puts the new issue first in a fresh array: [e1, e2] plus r gives [r, e1, e2], and null
        /// gives [r]. The input array is never changed, so callers must use the return value.
        /// </summary>
        internal static Issue[] AddRuntimeError (Issue[] issues, Issue issue) {
            if (issues == null) {
                return new Issue[] { issue };
            }
            var tmp = new Issue[issues.Length + 1];
            tmp [0] = issue;
            Array.Copy (issues, 0, tmp, 1, issues.Length);
            return tmp;
        }

        /// <summary>
        /// Shows the error page on the main thread and records ErrorPage through the field,
        /// bypassing the PlayerStatus setter, so no PlayerStatusChanged event is raised.
        /// </summary>
        private void ProcessRuntimeException (Exception ex) {
            DeviceExtensions.InvokeOnMainThread (() => {
                _app.PresentErrorPage (ex);
            });
            _playerStatus = PlayerVisualStatus.ErrorPage;
        }

        /// <summary>
        /// Same as the overload above, and also reports the exception. Most callers discard the
        /// returned task with Forget, so the page switch happens without waiting for the report.
        /// </summary>
        private async Task ProcessRuntimeException (string message, Exception ex) {
            DeviceExtensions.InvokeOnMainThread (() => {
                _app.PresentErrorPage (message, ex);
            });
            _playerStatus = PlayerVisualStatus.ErrorPage;
            await UnhandledExceptionReporter.ReportException (message, ex);
        }
    }
}
