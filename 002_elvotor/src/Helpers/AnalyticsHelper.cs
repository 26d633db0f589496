/*
 * Sends one analytics event through the analytics service resolved once from DependencyService. It
 * attaches the view name, and stores the item under the event name as its key. Any exception
 * raised while doing so is caught and dropped.
 */
using System;
using System.Collections.Generic;
using elvotor.Enum;
using elvotor.Interfaces;
using Xamarin.Forms;

namespace elvotor.Helpers
{
   public static class AnalyticsHelper
    {
        private static readonly IAnalyticsService _analyticsService = DependencyService.Get<IAnalyticsService>();
        public static void LogEvent(string eventName, string viewName, string item)
        {
            try
            {
                var parameters = new Dictionary<string, object>()
                {
                    { AnalyticsOptions.ViewName, viewName},
                    { eventName, item}
                };
                _analyticsService.LogEvent(eventName, parameters);
            }
            catch (Exception e)
            {
                
            }
        }
    }
}
