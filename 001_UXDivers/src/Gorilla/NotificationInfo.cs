/*
 * A recommendation shown to the user as a notification, and how the user left the notifications.
 */
namespace UXDivers.Gorilla
{
    /// <summary>
    /// One notification: what it recommends, which issues it relates to, and its texts.
    /// </summary>
    public class NotificationInfo
    {
        public NotificationType Type { get; set; }

        public IssueType IssueType { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// How the notifications were dismissed and, when the user picked one, which.
    /// </summary>
    public class NotificationResult
    {
        public NotificationResult(DismissMode mode, NotificationInfo selected)
        {
            Mode = mode;
            Selected = selected;
        }

        public DismissMode Mode { get; private set; }

        public NotificationInfo Selected { get; private set; }
    }
}
