/*
 * One log message: a sequence number, when it was logged, its level, the formatted text and the
 * exception it is about, if any.
 */
using System;

namespace UXDivers.Gorilla
{
	public class LogEventArgs : EventArgs
	{
		public LogEventArgs(long id, DateTime timestamp, LogLevel level, string message, Exception exception)
		{
			Id = id;
			Timestamp = timestamp;
			Level = level;
			Message = message;
			Exception = exception;
		}

		public long Id { get; private set; }
		public DateTime Timestamp { get; private set; }
		public LogLevel Level { get; private set; }
		public string Message { get; private set; }
		public Exception Exception { get; private set; }
	}
}
