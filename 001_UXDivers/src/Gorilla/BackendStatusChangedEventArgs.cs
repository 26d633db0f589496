/*
 * Event data for a backend status change: the old and new status, and whether the user asked for
 * the change.
 */
using System;

namespace UXDivers.Gorilla
{
	public class BackendStatusChangedEventArgs : EventArgs
	{
		public BackendStatusChangedEventArgs(BackendStatus oldStatus, BackendStatus newStatus, bool userRequested)
		{
			OldStatus = oldStatus;
			NewStatus = newStatus;
			UserRequested = userRequested;
		}

		public BackendStatus OldStatus { get; private set; }
		public BackendStatus NewStatus { get; private set; }
		public bool UserRequested { get; private set; }
	}
}
