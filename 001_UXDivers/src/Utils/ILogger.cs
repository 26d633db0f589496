/*
 * Internal logger contract with a settable Level and four severities, each taking a plain message,
 * an exception with a message, or a format string with arguments.
 */
using System;

namespace UXDivers.Utils
{
    interface ILogger
    {
        LogLevel Level { get; set; }

        void Error(string message);

        void Error(Exception ex, string message);

        void ErrorFormat(string message, params object[] args);

        void Warn(string message);

        void Warn(Exception ex, string message);

        void WarnFormat(string message, params object[] args);

        void Info(string message);

        void Info(Exception ex, string message);

        void InfoFormat(string message, params object[] args);

        void Verbose(string message);

        void Verbose(Exception ex, string message);

        void VerboseFormat(string message, params object[] args);
    }

    /// <summary>
    /// This is distinct from UXDivers.Gorilla.LogLevel: it adds Warn, so Info and Verbose sit at 2
    /// and 3 here instead of 1 and 2.
    /// </summary>
    enum LogLevel
    {
        Error,
        Warn,
        Info,
        Verbose,
    }

  
}
