/*
 * Event data for a backend error: the exception, plus flags marking a connection failure or a
 * resolution error.
 */
using System;

namespace UXDivers.Gorilla
{
	public class BackendErrorEventArgs : EventArgs
	{
		public BackendErrorEventArgs(Exception error, bool isConnectionFailure, bool isResolutionError)
		{
			Error = error;
			IsConnectionFailure = isConnectionFailure;
			IsResolutionError = isResolutionError;
		}

		public Exception Error { get; private set; }
		public bool IsConnectionFailure { get; private set; }
		public bool IsResolutionError { get; private set; }
	}
}
