/*
 * Mirrors every Logger message to the platform console while active, by subscribing a handler to
 * Logger.NewMessage on Start and removing it on Stop. Messages are formatted with the same
 * formatter the in-memory log uses, so both outputs match line for line.
 */
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Defines the console log service.
    /// </summary>
    public static class LogToConsole
    {
		/// <summary>
		/// Indicates whether message are being logged to the console or not.
		/// </summary>
		public static bool Active { get; private set; }

		private static IConsole _consoleService;

        /// <summary>
        /// Starts logging to the console.
        /// </summary>
        public static void Start()
        {
            // The console service is resolved on the first Start and reused later. If the platform
            // has no IConsole, Start throws before subscribing, so Active stays false.
            if (_consoleService == null)
            {
                _consoleService = DependencyService.Get<IConsole>();
                if (_consoleService == null)
                {
					throw new GorillaCriticalException(string.Format(SR.PlatformSpecificServiceNotFound, "ConsoleService"));
                }
            }

            Logger.NewMessage += NewMessageHandler;

			Active = true;
        }

		/// <summary>
		/// Stops logging to the console.
		/// </summary>
		public static void Stop()
		{
			Logger.NewMessage -= NewMessageHandler;
			Active = false;
		}

        /// <summary>
        /// Only runs between Start and Stop, so _consoleService is already resolved here.
        /// </summary>
        private static void NewMessageHandler(object sender, LogEventArgs e)
        {
            var message = LogToMemory.DefaultMessageFormatter(e);

            // Error-level messages go to the error stream; Info, Verbose and any other level go to
            // the normal output.
            if (e.Level == LogLevel.Error)
            {
                _consoleService.ErrorWriteLine(message);
            }
            else
            {
                _consoleService.WriteLine(message);
            }
        }
    }
}
