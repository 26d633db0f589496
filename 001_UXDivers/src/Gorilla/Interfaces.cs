/*
 * Declares the service contracts the host app works through: loading XAML and JSON, reading
 * platform and screen details, presenting pages, alerts and notifications, and talking to a
 * backend server. It also covers finding servers by broadcasting on a port, plus screenshot, sleep
 * and orientation helpers, usage recommendations and an indenting output formatter. Several
 * members return Tasks, so callers await UI or network work instead of blocking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using System.Runtime;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;

namespace UXDivers.Gorilla
{
    #region Interfaces

    public interface IXamlLoader
    {
        /// <summary>
        /// The where constraint limits targets to BindableObject, so XAML can only be loaded into
        /// bindable Xamarin.Forms objects.
        /// </summary>
        void LoadFromXaml<TView>(TView view, string xaml) where TView : BindableObject;

        void LoadResourceDictionary(ResourceDictionary rd, string xaml);
    }

    public interface IJsonInspector
    {
        object GetProperty(object obj, string propertyName);

        IEnumerable<string> GetPropertiesNames(object obj);
    }

    public interface IJsonLoader
    {
        object LoadObject(string json);

        object LoadObjectAndGetProperty(string json, string propertyName);
    }

    public interface IEnvironmentInfo
    {
        HostPlatform PlatformType { get; }

        HostResolution PlatformScreenResolution { get; }

        string PlatformImagePostfix { get; }

        /// <summary>
        /// Unlike PlatformImagePostfix, this takes an explicit resolution, so callers can ask for
        /// the postfix of a resolution other than the current screen's.
        /// </summary>
        string GetPlatformImagePostfix(HostResolution resolution);

        bool IsSdk { get; }

    }

    public interface IAppConnector
    {
        event EventHandler MainPageChanged;

        void PresentConnectionPage();

        void PresentStatusPage(bool userRequested);

        void PresentSettingsPage();

        void PresentErrorPage(string message, Exception exception);

        void PresentErrorPage(Exception exception);

        void PresentEmptyPage();

        /// <summary>
        /// Reports completion through a callback taking an Exception instead of returning a Task.
        /// </summary>
        void Show(Page page, Action<Exception> onCompleted);

        void SetAppXaml(ResourceDictionary rd);

        System.Threading.Tasks.Task DisplayAlert(string title, string message, string cancel);

        /// <summary>
        /// This overload adds an accept button and returns a bool, unlike the single-button
        /// overload above, which returns a plain Task.
        /// </summary>
        System.Threading.Tasks.Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

        System.Threading.Tasks.Task<NotificationResult> DisplayNotifications(NotificationInfo[] notifications);

        bool IsConnectionPageDisplayed();

        Page GetCurrentPage();
    }

    public interface IBackend
    {
        event EventHandler<BackendStatusChangedEventArgs> StatusChanged;

        event EventHandler<BackendErrorEventArgs> ErrorOccurred;

        event EventHandler<BackendKnownAssembliesEventArgs> KnownAssembliesRequested;

        event EventHandler<IncompatibleServerEventArgs> IncompatibleServer;

        /// <summary>
        /// Takes several transport names and the same userRequested flag that Disconnect takes.
        /// </summary>
        void Connect(Uri serverAddres, string[] transports, bool userRequested);

        /// <summary>
        /// Registers an asynchronous handler per message name; the handler's payload is typed as
        /// TData.
        /// </summary>
        void On<TData>(string messageName, Func<TData, System.Threading.Tasks.Task> handler);

        void Emit<TData>(string message, TData data);

        void Disconnect(bool userRequested);

        BackendStatus Status { get; }

        System.Threading.Tasks.Task<bool> ReportError(string jsonReport);

        System.Threading.Tasks.Task<bool> DumpLog(List<string> log);

        System.Threading.Tasks.Task<TData> Get<TData>(string path);
    }

    public interface IBackendDiscovery
    {
        event EventHandler<ServerDiscoveredEventArgs> NewServerDiscovered;

        /// <summary>
        /// Discovery is started on a port and ended with Stop; IsDiscovering reports which state it
        /// is in.
        /// </summary>
        void Start(int port);

        bool IsDiscovering { get; }

        void Stop();

        /// <summary>
        /// Both intervals are settable, so timing can be tuned while discovery runs or before it
        /// starts.
        /// </summary>
        TimeSpan BroadcastInterval { get; set; }

        TimeSpan ResponseWaitInterval { get; set; }

        DiscoveredServer[] Servers { get; }
    }

    public interface IScreenshotManager
    {
        /// <summary>
        /// Returns the captured image as a raw byte array.
        /// </summary>
        byte[] Capture();
    }

    public interface IDeviceSleep
    {
        void PreventAutoSleep();

        void StopPreventingAutoSleep();

    }

    /// <summary>
    /// Extends INotifyPropertyChanged and also exposes OrientationChanged, so listeners can
    /// subscribe through either mechanism.
    /// </summary>
    public interface IDeviceOrientation : INotifyPropertyChanged
    {
        event EventHandler OrientationChanged;

        DeviceOrientations Orientation { get; }

        bool IsPortrait { get; }

        bool IsLandscape { get; }
    }

    public interface IDeviceOrientationLocator
    {
        IDeviceOrientation Helper { get; }
    }

    public interface IUsageRecommendations
    {
        bool HasDesignTimeDataRecommendation { get; }

        bool HasSdkRecommendation { get; }

        NotificationInfo GetDesignTimeDataRecommendation();

        NotificationInfo GetSDKRecommendation();
    }

    public interface IOutputFormatter
    {
        /// <summary>
        /// Every method returns an IOutputFormatter, allowing chained calls such as
        /// Append(x).AppendLine().
        /// </summary>
        IOutputFormatter Append(char value);

        IOutputFormatter Append(string value);

        IOutputFormatter AppendLine(string value);

        IOutputFormatter AppendLine();

        IOutputFormatter IncrementIndent();

        IOutputFormatter DecrementIndent();
    }

    #endregion
}
