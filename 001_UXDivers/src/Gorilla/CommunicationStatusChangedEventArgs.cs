/*
 * Event data for a change of the communication status: the server address and the backend's old
 * and new status.
 */
using System;

namespace UXDivers.Gorilla
{
	public class CommunicationStatusChangedEventArgs : EventArgs
	{
		public CommunicationStatusChangedEventArgs(Uri serverAddress, BackendStatusChangedEventArgs e)
		{
			ServerAddress = serverAddress;
			OldStatus = e.OldStatus;
			NewStatus = e.NewStatus;
			UserRequested = e.UserRequested;
		}

		public Uri ServerAddress { get; private set; }
		public BackendStatus OldStatus { get; private set; }
		public BackendStatus NewStatus { get; private set; }
		public bool UserRequested { get; private set; }
	}
}
