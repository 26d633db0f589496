/*
 * Hands server messages to one handler, one at a time and in the order they were queued. Each
 * message is handled on the main thread, after the previous one finished; the task returned by
 * Queue completes when the message has been handled (or faults with the handler's exception,
 * which does not stop the messages after it).
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal class DispatchQueue
    {
        readonly Action<ServerMessage> _dispatcher;
        readonly object _lock = new object();
        Task _tail = Task.FromResult(true);

        public DispatchQueue(Action<ServerMessage> dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public Task Queue(ServerMessage message)
        {
            lock (_lock)
            {
                _tail = _tail.ContinueWith(previous => Dispatch(message), TaskScheduler.Default).Unwrap();
                return _tail;
            }
        }

        Task Dispatch(ServerMessage message)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    _dispatcher(message);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, "[Dispatch] Error handling server message.");
                    throw;
                }
            });
        }
    }
}
