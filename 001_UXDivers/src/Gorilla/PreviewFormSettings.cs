using Newtonsoft.Json;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Which kind of screen the player is showing at the moment.
    /// </summary>
    public enum PlayerVisualStatus
    {
        Unknown,
        ConnectionPage,
        Page,
        StatusPage,
        StatusPageWaitingIssuesFixes, //in this status the iou waits switch back to page after error/warning were fixed
        ErrorPage
    }

    /// <summary>
    /// This enum determines when the App switches to the StatusPage when connected with BoardApp
    /// </summary>
    public enum SwitchStatusPageBehavior
    {
        OnError,
        OnErrorOrWarning,
        Never
    }

    /// <summary>
    /// This enum determines when the App should switch back to the Page when there are erros or warnings.
    /// </summary>
    public enum SwitchBackToPageBehavior
    {
        /// <summary>
        /// Will return to page when error is fixed
        /// </summary>
        ErrorsCleared,
        /// <summary>
        /// Will return to page when error AND warnings are cleared
        /// </summary>
        ErrorAndWarningCleared,
        /// <summary>
        /// Stays in StatusPage waiting for user action.
        /// </summary>
        Never
    }

    /// <summary>
    /// Handshake sits between Connecting and Connected, while the two sides agree on terms.
    /// </summary>
    public enum BackendStatus
    {
        Connected,
        Handshake,
        Disconnected,
        Connecting
    }

    #region Enums
    public enum DeviceOrientations
    {
        Unknown,
        Portrait,
        Landscape
    }

    /// <summary>
    /// Only Android and iOS hosts are covered.
    /// </summary>
    public enum HostPlatform
    {
        Android,
        iOS
    }

    /// <summary>
    /// Screen density buckets, listed from lowest to highest.
    /// </summary>
    public enum HostResolution
    {
        Low,
        Mid,
        High,
        XHigh,
        XxHigh,
        XxxHigh
    }
    #endregion
}
