/*
 * Sends one named event along with a dictionary of parameter values.
 */
using System.Collections.Generic;


namespace elvotor.Interfaces
{
    public interface IAnalyticsService
    {
        void LogEvent(string eventName, IDictionary<string, object> parameters);
    }
}
