/*
 * Marks errors treated as fatal; ElevateIfCritical rethrows only these on the UI thread and
 * ignores every other exception.
 */
using System;

namespace UXDivers.Gorilla 
{
    public class GorillaCriticalException : Exception 
    {
        public GorillaCriticalException(string message) : base(message)
        {
        }

        public static void ElevateIfCritical(Exception ex)
        {
            if (ex is GorillaCriticalException)
            {
                // When the caller is already on the UI thread the throw happens inline and reaches
                // that caller.
                DeviceExtensions.InvokeOnMainThread(() => {
                    throw ex;
                });
            }
        }
    }
}
