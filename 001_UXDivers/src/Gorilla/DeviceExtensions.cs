/*
 * Runs actions on the UI thread through a platform IUIThreadHelper, fetched lazily from
 * DependencyService and cached in a static field shared by both methods; a missing service raises
 * GorillaCriticalException. InvokeOnMainThread runs the action inline when already on the UI
 * thread and otherwise posts it without waiting. InvokeOnMainThreadWaitting blocks the caller
 * until the posted action has finished.
 */
using System;
using System.Threading;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    public static class DeviceExtensions
    {
        private static IUIThreadHelper _helper;

        public static void InvokeOnMainThread(Action action)
        {
            if (_helper == null)
            {
                _helper = DependencyService.Get<IUIThreadHelper>();
                if (_helper == null)
                {
                    throw new GorillaCriticalException(String.Format(SR.PlatformSpecificServiceNotFound, "UIThreadHelper"));
                }
            }

            if (_helper.IsUIThread())
            {
                action();
            }
            else
            {
                Device.BeginInvokeOnMainThread(() => action());
            }
        }

        public static void InvokeOnMainThreadWaitting(Action action)
        {
            if (_helper == null)
            {
                _helper = DependencyService.Get<IUIThreadHelper>();
                if (_helper == null)
                {
                    throw new GorillaCriticalException(String.Format(SR.PlatformSpecificServiceNotFound, "UIThreadHelper"));
                }
            }

            // Running inline is required here: posting and then waiting on the UI thread would
            // block the very thread that must run the action.
            if (_helper.IsUIThread())
            {
                action();
                return;
            }
                
            using (ManualResetEvent actionReady = new ManualResetEvent(false))
            {
                Device.BeginInvokeOnMainThread(() => 
                {
                    // Set also when the action throws, so the waiting thread is released.
                    try
                    {
                        action();
                    }
                    finally
                    {
                        actionReady.Set();
                    }
                });

                // Exceptions from the action are raised on the main thread, not in this caller,
                // which only resumes.
                actionReady.WaitOne();
            }
        }
    }
}
