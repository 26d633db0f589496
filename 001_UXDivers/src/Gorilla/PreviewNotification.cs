/*
 * Enumerates notification kinds, how a notification was dismissed, and whether issues are errors
 * or warnings.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    public enum NotificationType
    {
        DesignTimeData,
        Sdk
    }

    public enum DismissMode
    {
        Manual,
        AutoDismiss,
        Cancelled
    }

    public enum IssueType
    {
        Errors,
        Warnings
    }
}
