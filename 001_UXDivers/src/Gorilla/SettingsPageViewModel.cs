/*
 * Backs the settings screen. Each toggle reads its current value and, on a real change, writes the
 * new value to Preferences and raises PropertyChanged. The logging toggles read the live Active
 * state of LogToMemory and LogToConsole, and start or stop those services as well as saving the
 * preference. Navigation, log viewing and language selection are handed to the caller through the
 * delegates passed to the constructor. Language data and the current index come from
 * CultureManager.
 */
using System;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal class SettingsPageViewModel : ViewModelBase
    {
        readonly Action _viewLog;
        readonly Command _backCommand;
        readonly Command _clearImageCache;

        /// <summary>
        /// back and viewLog are caller-supplied navigation actions. setLanguages receives
        /// the available language names once, during construction.
        /// </summary>
        public SettingsPageViewModel(Action back, Action viewLog, Func<DefaultAppConnector.Images, ImageSource> imageResolver, Action<string[]> setLanguages, string applicationTitle, string version, Color? navigationBarColor) :
        base(imageResolver, applicationTitle, version, navigationBarColor)
        {
            _viewLog = viewLog;

            _backCommand = new Command(back);

            // Clears the image disk cache, then confirms with a dialog. The dialog is shown only
            // after the invalidation finishes.
            _clearImageCache = new Command(async () =>
            {
                await ImageDownloader.ImageService.InvalidateDiskCacheAsync();
                await Coordinator.Instance.DisplayInfoDialog(SR.ImageCacheClearedConfirmationTitle, SR.ImageCacheClearedConfirmationMessage);
            });

            // Invoke throws if setLanguages is null, so callers must always pass a delegate.
            setLanguages.Invoke(CultureManager.Instance.Languages);
        }

        public void ViewLog()
        {
            _viewLog();
        }

        public ImageSource ChevronRightIcon
        {
            get
            {
                return ImageSource.FromResource(ImageHelper.GetChevronRightIconResourceForCurrentResolution());
            }
        }

        public Command BackCommand
        {
            get
            {
                return _backCommand;
            }
        }

        public Command ClearImageCommand
        {
            get
            {
                return _clearImageCache;
            }
        }

        public bool WarnSDKNeeded
        {
            get { return Preferences.WarnSdkNeeded; }
            set
            {
                if (Preferences.WarnSdkNeeded != value)
                {
                    Preferences.WarnSdkNeeded = value;
                    RaisePropertyChanged("WarnSDKNeeded");
                }
            }
        }

        public bool WarnMissingSampleData
        {
            get { return Preferences.WarnMissingSampleData; }
            set
            {
                if (Preferences.WarnMissingSampleData != value)
                {
                    Preferences.WarnMissingSampleData = value;
                    RaisePropertyChanged("WarnMissingSampleData");
                }
            }
        }


        public bool ShowGeneralIssues
        {
            get { return Preferences.ShowGeneralIssues; }
            set
            {
                if (Preferences.ShowGeneralIssues != value)
                {
                    Preferences.ShowGeneralIssues = value;
                    RaisePropertyChanged("ShowGeneralIssues");
                }
            }
        }

        /// <summary>
        /// The getter and the change check use the running service state rather than the stored
        /// preference. The preference is only written when the running state actually flips.
        /// </summary>
        public bool LogToMemory
        {
            get { return UXDivers.Gorilla.LogToMemory.Active; }
            set
            {
                if (value != UXDivers.Gorilla.LogToMemory.Active)
                {
                    Preferences.LogToMemory = value;

                    // Starting clears any entries already in memory, so switching this on discards
                    // the previous log.
                    if (value)
                    {
                        UXDivers.Gorilla.LogToMemory.Start();
                    }
                    else
                    {
                        UXDivers.Gorilla.LogToMemory.Stop();
                    }

                    RaisePropertyChanged("LogToMemory");
                }
            }
        }

        /// <summary>
        /// Same pattern as LogToMemory. Starting can throw GorillaCriticalException when the
        /// platform has no console service, and this happens after the preference has already been
        /// saved.
        /// </summary>
        public bool LogToConsole
        {
            get { return UXDivers.Gorilla.LogToConsole.Active; }
            set
            {
                if (value != UXDivers.Gorilla.LogToConsole.Active)
                {
                    Preferences.LogToConsole = value;

                    if (value)
                    {
                        UXDivers.Gorilla.LogToConsole.Start();
                    }
                    else
                    {
                        UXDivers.Gorilla.LogToConsole.Stop();
                    }
                    RaisePropertyChanged("LogToConsole");
                }
            }
        }


        /// <summary>
        /// Maps the log level to a picker index: Error or any other level is 0, Info is 1, Verbose
        /// is 2.
        /// </summary>
        public int LogLevelIndex
        {
            get
            {
                switch (Logger.LogLevel)
                {
                    case LogLevel.Verbose:
                        return 2;
                    case LogLevel.Info:
                        return 1;
                    default:
                        return 0;
                }
            }
            set
            {
                // The guard compares the incoming index with the numeric value of the current
                // LogLevel, not with the index the getter returns.
                if (value != (int)Logger.LogLevel)
                {
                    // Any index other than 1 or 2, including -1 or 5, selects Error. The level is
                    // applied to Logger and also saved to Preferences.
                    switch (value)
                    {
                        case 1:
                            Logger.LogLevel = LogLevel.Info;
                            Preferences.LogLevel = LogLevel.Info;
                            break;
                        case 2:
                            Logger.LogLevel = LogLevel.Verbose;
                            Preferences.LogLevel = LogLevel.Verbose;
                            break;
                        default:
                            Logger.LogLevel = LogLevel.Error;
                            Preferences.LogLevel = LogLevel.Error;
                            break;
                    }
                    RaisePropertyChanged("LogLevelIndex");
                }
            }
        }

        public int SelectedLanguage
        {
            get
            {
                return CultureManager.Instance.CurrentLanguageIndex;
            }
            // There is no equality check, so every assignment, even of the same index, reaches
            // CultureManager and raises SelectedLanguage.
            set
            {
                CultureManager.Instance.CurrentLanguageIndex = value;
                RaisePropertyChanged("SelectedLanguage");
            }
        }

        public bool HasLanguages { get { return CultureManager.Instance.HasLanguages; } }

        /// <summary>
        /// Shows a "not available" message when CultureManager reports no languages, and the
        /// default-language text otherwise.
        /// </summary>
        public string LanguagePlaceholder
        {
            get
            {
                if (!HasLanguages)
                {
                    return String.Format(SR.LanguageNotAvailableMessage, Preferences.LastSelectedCulture ?? System.Globalization.CultureInfo.CurrentUICulture.Name, "Default");
                }
                return String.Format(SR.DefaultLanguageMessage, "Default");
            }
        }

        /// <summary>
        /// The preference is saved even when the platform offers no IDeviceSleep. In that case the
        /// change is only stored and not applied to the device.
        /// </summary>
        public bool PreventAutoSleep
        {
            get { return Preferences.PreventAutoSleep; }
            set
            {
                if (Preferences.PreventAutoSleep != value)
                {
                    Preferences.PreventAutoSleep = value;

                    var deviceSleep = DependencyService.Get<IDeviceSleep>();
                    if(deviceSleep != null)
                    {
                        if (value)
                        {
                            deviceSleep.PreventAutoSleep();
                        }
                        else
                        {
                            deviceSleep.StopPreventingAutoSleep();
                        }
                    }

                    RaisePropertyChanged("PreventAutoSleep");
                }
            }
        }
    }
}
