/*
 * Gives typed, defaulted access to GorillaLib preferences kept in a platform ISettings store. Each
 * preference is a key constant, a default constant and a static property that reads with GetValue
 * and writes with SetValue. The store is resolved lazily through DependencyService and cached.
 * Every store call is wrapped so that a failure is logged and the caller gets the default value,
 * or no write happens, instead of an exception. Of the setters, only ShowGeneralIssues raises the
 * static PropertyChanged event.
 */
using System;
using System.ComponentModel;

namespace UXDivers.Gorilla
{
    /// <summary>
    /// Wraps access to the GorillaLib preferences storage.
    /// </summary>
    public static class Preferences
    {
        //
        // warn about sdk needed
        //

        private const string WarnSdkNeededKey = "GP_WarnSdkNeeded";
        /// <summary>
        /// Each *Default constant is what the getter returns while its key has never been written,
        /// or when the store is missing or throws.
        /// </summary>
        private const bool WarnSdkNeededDefault = true;


        //
        //
        // warn about missing sample data
        //
        //

        private const string WarnMissingSampleDataKey = "GP_WarnMissingSampleData";
        private const bool WarnMissingSampleDataDefault = true;

        //
        //
        //  show general issues
        //
        //

        public const string ShowGeneralIssuesPropertyName = "ShowGeneralIssues";
        private const string ShowGeneralIssuesKey = "GP_ShowGeneralIssues";
        private const bool ShowGeneralIssuesDefault = false;



        //
        //
        // log to memory
        //
        //

        private const string LogToMemoryKey = "GP_LogToMemory";

        private const bool LogToMemoryDefault = false;

        //
        //
        // log to console
        //
        //

        private const string LogToConsoleKey = "GP_LogToConsole";

        private const bool LogToConsoleDefault = true;


        //
        //
        // notifications auto hide interval
        //
        //

        private const string NotificationsAutoHideIntervalInSecondsKey = "GP_NotificationAutoHideIntervalInSeconds";
        /// <summary>
        /// Whole seconds.
        /// </summary>
        private const int NotificationsAutoHideIntervalInSecondsDefault = 2;


        //
        //
        // log level
        //
        //

        private const string LogLevelKey = "GP_LogLevel";
        private const LogLevel LogLevelDefault = LogLevel.Error;


        //
        //
        // Dialog Language
        //
        //

        private const string LastSelectedCultureKey = "GP_LastSelectedCulture";
        /// <summary>
        /// With a null default, LastSelectedCulture reads as null until a culture has been stored.
        /// </summary>
        private const string LastSelectedCultureDefault = null;

        //
        //
        // Prevent App Sleep
        //
        //

        private const string PreventSleepKey = "GP_PreventSleep";
        private const bool PreventSleepDefault = true;

        /// <summary>
        /// Holds the resolved store. It stays null when resolution fails, so the next access tries
        /// again.
        /// </summary>
        private static ISettings _SettingsInstance;

		/// <summary>
		/// Fires when the value of some preference changes.
		/// </summary>
		public static event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// On failure this logs an error and returns null; callers treat null as "no store
		/// available".
		/// </summary>
		private static ISettings Settings
		{
			get
			{
				if (_SettingsInstance == null)
				{
					_SettingsInstance = Xamarin.Forms.DependencyService.Get <ISettings>();

					if (_SettingsInstance == null)
					{
						Logger.LogError("Unable to initialize settings.");
					}
				}

				return _SettingsInstance;
			}
		}

        /// <summary>
        /// The boolean and int properties below are thin wrappers. Setting one only writes to the
        /// store and notifies no one.
        /// </summary>
        public static bool WarnSdkNeeded
        {
            get { return GetValue(WarnSdkNeededKey, WarnSdkNeededDefault); }
            set { SetValue(WarnSdkNeededKey, value); }
        }

        public static bool WarnMissingSampleData
        {
            get { return GetValue(WarnMissingSampleDataKey, WarnMissingSampleDataDefault); }
            set { SetValue(WarnMissingSampleDataKey, value); }
        }

        /// <summary>
        /// The only setter that raises PropertyChanged. It fires even when the new value equals the
        /// stored one.
        /// </summary>
        public static bool ShowGeneralIssues
        {
            get { return GetValue(ShowGeneralIssuesKey, ShowGeneralIssuesDefault); }
            set
            {
                SetValue(ShowGeneralIssuesKey, value);
                RaisePropertyChanged(ShowGeneralIssuesPropertyName);
            }
        }

        public static bool LogToMemory
        {
            get { return GetValue(LogToMemoryKey, LogToMemoryDefault); }
            set { SetValue(LogToMemoryKey, value); }
        }

        public static int NotificationsAutoHideIntervalInSeconds
        {
            get { return GetValue(NotificationsAutoHideIntervalInSecondsKey, NotificationsAutoHideIntervalInSecondsDefault); }
            set { SetValue(NotificationsAutoHideIntervalInSecondsKey, value); }
        }

        public static bool LogToConsole
        {
            get { return GetValue(LogToConsoleKey, LogToConsoleDefault); }
            set { SetValue(LogToConsoleKey, value); }
        }

        /// <summary>
        /// The enum is passed to the store as its own type T; how it is stored depends on the
        /// platform ISettings.
        /// </summary>
        public static LogLevel LogLevel
        {
            get { return GetValue(LogLevelKey, LogLevelDefault); }
            set { SetValue(LogLevelKey, value); }
        }

        public static string LastSelectedCulture
        {
            get { return GetValue(LastSelectedCultureKey, LastSelectedCultureDefault); }
            set { SetValue(LastSelectedCultureKey, value); }
        }

        
        public static bool PreventAutoSleep
        {
            get { return GetValue(PreventSleepKey, PreventSleepDefault); }
            set { SetValue(PreventSleepKey, value); }
        }


        /// <summary>
        /// Gets an application preference value of a given type and key.
		/// 
		/// You should use one of the constant keys of this class, or one that is unlikely to be used
		/// by GorillaLib. If the key is already used with another data type, the original underlying value
		/// is returned as the default value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key">The key of the value to retrieve.</param>
        /// <param name="defaultValue">The default value to use, if the key is not found.</param>
        /// <returns>The preference value.</returns>
        internal static T GetValue<T>(string key, T defaultValue)
        {
            // Any exception from the store is logged together with the key, and defaultValue is
            // returned instead.
            try
            {
                // Settings is read twice here. If resolution fails, each read retries and logs its
                // own error.
                return Settings != null ? Settings.GetValueOrDefault<T>(key, defaultValue) : defaultValue;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Getting application property " + key);
                return defaultValue;
            }
        }


        /// <summary>
        /// Stores an application preference value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        internal static void SetValue <T> (string key, T value)
        {
            try
            {
                // With no store, the ?. makes this a silent no-op; the missing store was already
                // logged by the Settings getter.
                Settings?.AddOrUpdateValue<T>(key, value);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Setting application property " + key);
            }
        }


        /// <summary>
        /// Removes a key so its getter falls back to its default again.
        /// </summary>
        internal static void ClearValue(string key)
        {
            try
            {
                Settings?.Remove(key);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Clearing application property " + key);
            }
        }

        /// <summary>
        /// Raised with a null sender and null arguments when NotifyApplicationCurrentInitialized is
        /// called.
        /// </summary>
        internal static event EventHandler ApplicationCurrentInitialized;
        internal static void NotifyApplicationCurrentInitialized()
        {
            if (ApplicationCurrentInitialized != null)
                ApplicationCurrentInitialized(null, null);
        }


        /// <summary>
        /// The class is static, so typeof(Preferences) stands in as the event sender.
        /// </summary>
        private static void RaisePropertyChanged(string propertyName)
        {
			if (PropertyChanged != null)
			{
				PropertyChanged(typeof(Preferences), new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
