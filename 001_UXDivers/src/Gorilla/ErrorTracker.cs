/*
 * Abstract sink for XAML build errors, with one implementation that records each message on a
 * payload.
 */
namespace UXDivers.Gorilla
{
    internal abstract class ErrorTracker
    {
        public abstract void AddError(string error);
    }

    internal class PayloadErrorTracker : ErrorTracker
    {
        public PayloadErrorTracker(PayloadBase payload)
        {
            Payload = payload;
        }

        public PayloadBase Payload { get; set; }

        public override void AddError(string message)
        {
            // Each message is appended to the payload's error list through Coordinator. It is
            // tagged with area Xaml, scope Player and the payload's targetId.
            Payload.errors = Coordinator.AddRuntimeError(Payload.errors,
                Coordinator.CreateIssue(message, null, Coordinator.AreaXaml, Coordinator.ScopePlayer, Payload.targetId));
        }
    }
}
