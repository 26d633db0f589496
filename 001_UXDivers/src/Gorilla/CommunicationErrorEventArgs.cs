/*
 * Event data for a communication error, taken from the backend's error.
 */
using System;

namespace UXDivers.Gorilla
{
	public class CommunicationErrorEventArgs : EventArgs
	{
		public CommunicationErrorEventArgs(BackendErrorEventArgs e)
		{
			Exception = e.Error;
			IsConnectionFailure = e.IsConnectionFailure;
			IsResolutionError = e.IsResolutionError;
		}

		public Exception Exception { get; private set; }
		public bool IsConnectionFailure { get; private set; }
		public bool IsResolutionError { get; private set; }
	}
}
