/*
 * Reports player exceptions to the server as JSON. A report that cannot be sent (no connection,
 * or the server refused it) is kept and sent by CheckForPendingExceptions, which the coordinator
 * calls each time a connection is established.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UXDivers.Gorilla
{
    internal static class UnhandledExceptionReporter
    {
        static readonly List<string> _pending = new List<string>();

        /// <summary>
        /// Never throws: a failure to send keeps the report for later.
        /// </summary>
        public static async Task ReportException(string message, Exception exception)
        {
            var report = JsonConvert.SerializeObject(new
            {
                message = message,
                exceptionType = exception?.GetType().FullName,
                exceptionMessage = exception?.Message,
                stackTrace = exception?.ToString(),
                timestamp = DateTime.UtcNow
            });
            if (!await TrySend(report))
            {
                lock (_pending)
                {
                    _pending.Add(report);
                }
            }
        }

        /// <summary>
        /// Sends the kept reports in order; those that fail again stay kept.
        /// </summary>
        public static async Task CheckForPendingExceptions()
        {
            string[] reports;
            lock (_pending)
            {
                reports = _pending.ToArray();
                _pending.Clear();
            }
            var failed = new List<string>();
            foreach (var report in reports)
            {
                if (!await TrySend(report))
                    failed.Add(report);
            }
            if (failed.Count > 0)
            {
                lock (_pending)
                {
                    _pending.InsertRange(0, failed);
                }
            }
        }

        static async Task<bool> TrySend(string report)
        {
            try
            {
                var coordinator = Coordinator.Instance;
                return coordinator != null && await coordinator.ReportError(report);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "[Report] Error sending exception report.");
                return false;
            }
        }
    }
}
