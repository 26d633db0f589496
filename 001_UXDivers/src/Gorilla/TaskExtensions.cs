/*
 * Lets a task run without being awaited: if it faults, the fault is logged instead of being lost.
 */
using System.Threading.Tasks;

namespace UXDivers.Gorilla
{
    internal static class TaskExtensions
    {
        /// <summary>
        /// context tells in the log what the task was doing.
        /// </summary>
        public static void Forget(this Task task, string context = null)
        {
            task.ContinueWith(t => Logger.LogError(t.Exception.GetBaseException(), context ?? "Unobserved task failed."), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
