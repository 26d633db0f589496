/*
 * Adapts the static Gorilla Logger to the ILogger interface. Each method passes its message,
 * exception or format arguments unchanged to the matching static Log call, and Level translates
 * between the two level enums. The wrapper holds no state of its own, so every instance reads and
 * changes the same global level.
 */
using System;

namespace UXDivers.Utils
{
	internal class LoggerWrapper : ILogger
	{
		/// <summary>
		/// Only Info and Verbose map to each other in both directions. Every other level, in either
		/// enum, becomes Error, so setting any other level and reading it back gives Error.
		/// </summary>
		public LogLevel Level {
			get {
				switch (UXDivers.Gorilla.Logger.LogLevel) {
				case UXDivers.Gorilla.LogLevel.Info:
					return LogLevel.Info;
				case UXDivers.Gorilla.LogLevel.Verbose:
					return LogLevel.Verbose;
				default:
					return LogLevel.Error;
				}
			}
			set {
				if (value == LogLevel.Info) {
					UXDivers.Gorilla.Logger.LogLevel = UXDivers.Gorilla.LogLevel.Info;
				} else if (value == LogLevel.Verbose) {
					UXDivers.Gorilla.Logger.LogLevel = UXDivers.Gorilla.LogLevel.Verbose;
				} else {
					UXDivers.Gorilla.Logger.LogLevel = UXDivers.Gorilla.LogLevel.Error;
				}
			}
		}

		public void Error (string message)
		{
			UXDivers.Gorilla.Logger.LogError (message);
		}

		public void Error (Exception ex, string message)
		{
			UXDivers.Gorilla.Logger.LogError (ex, message);
		}

		public void ErrorFormat (string message, params object[] args)
		{
			UXDivers.Gorilla.Logger.LogError (message, args);
		}

		public void Info (string message)
		{
			UXDivers.Gorilla.Logger.LogInfo (message);
		}

		public void Info (Exception ex, string message)
		{
			UXDivers.Gorilla.Logger.LogInfo (ex, message);
		}

		public void InfoFormat (string message, params object[] args)
		{
			UXDivers.Gorilla.Logger.LogInfo (message, args);
		}

		public void Verbose (string message)
		{
			UXDivers.Gorilla.Logger.LogVerbose (message);
		}

		public void Verbose (Exception ex, string message)
		{
			UXDivers.Gorilla.Logger.LogVerbose (ex, message);
		}

		public void VerboseFormat (string message, params object[] args)
		{
			UXDivers.Gorilla.Logger.LogVerbose (message, args);
		}

		/// <summary>
		/// Warnings go through LogError, the same call the Error methods use.
		/// </summary>
		public void Warn (string message)
		{
			UXDivers.Gorilla.Logger.LogError (message);
		}

		public void Warn (Exception ex, string message)
		{
			UXDivers.Gorilla.Logger.LogError (ex, message);
		}

		public void WarnFormat (string message, params object[] args)
		{
			UXDivers.Gorilla.Logger.LogError (message, args);
		}
	}
}
