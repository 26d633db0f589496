/*
 * Analytics events: printed, and appended to analytics.log in the app-data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FormsHost;

namespace elvotor.Linux
{
    public class AnalyticsService : Interfaces.IAnalyticsService
    {
        /// <summary>
        /// Example: an event "open" with parameters {screen: home} prints "[analytics] open
        /// screen=home" and appends "open screen=home" to the log. With null parameters only the
        /// event name is written.
        /// </summary>
        public void LogEvent(string eventName, IDictionary<string, object> parameters)
        {
            var line = eventName + (parameters == null ? "" : " " + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)));
            Console.Out.WriteLine("[analytics] " + line);
            File.AppendAllText(Path.Combine(Host.AppData, "analytics.log"), line + Environment.NewLine);
        }
    }
}
