/*
 * View model for the log viewer. LogContent renders the in-memory log entries as an HTML document
 * and is re-raised whenever LogToMemory reports a change. PushLogCommand uploads the entries
 * through the Coordinator, and ClearLogCommand empties them. The _isUploading flag disables both
 * commands while an upload runs. The LogChanged subscription is dropped the first time the page
 * disappears.
 */
using System;
using System.Text;
using Xamarin.Forms;

namespace UXDivers.Gorilla
{
    internal class LogViewPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Opens the HTML document. Each log entry is wrapped in a paragraph styled as black
        /// monospace text.
        /// </summary>
        const string LogHtmlHeader = "<html><head><style type=\"text/css\"> p { font-family: 'Droid Sans Mono', 'Courier New'; color: #000; } </style></head><body>";

        const string LogHtmlFooter = "</body></html>";

        /// <summary>
        /// A full standalone document, used instead of header plus footer when there are no
        /// entries. It centers a grey "Log is Empty" heading.
        /// </summary>
        const string EmptyLogHtml = "<html><head><style type=\"text/css\"> h2 { font-family: 'Droid Sans Mono', 'Courier New'; color: #bbb; } .container { position: absolute;top: 50%;left: 50%;-moz-transform: translateX(-50%) translateY(-50%);-webkit-transform: translateX(-50%) translateY(-50%);transform: translateX(-50%) translateY(-50%);}</style></head><body><div class=\"container\"><h2>Log is Empty</h2></div></body></html>";

        readonly Command _pushLogCommand;
        readonly Command _clearLogCommand;
        readonly Command _backCommand;

        /// <summary>
        /// The shared flag read by both commands' can-execute checks and by IsUploading.
        /// </summary>
        bool _isUploading = false;

        private readonly DialogHelper _dialogHelper;

        public LogViewPageViewModel(Page page, Func<DefaultAppConnector.Images, ImageSource> imageResolver, string applicationTitle, string version, Color? navigationBarColor) :
        base(imageResolver, applicationTitle, version, navigationBarColor)
        {
            _backCommand = new Command(() =>
            {
                page.Navigation.PopAsync();
            });

            // Alerts for upload results are shown through this helper, tied to the given page.
            _dialogHelper = new DialogHelper(page);

            // Clearing goes through LogToMemory.Clear, which raises LogChanged, so LogContent
            // refreshes through LogChangedHandler.
            _clearLogCommand = new Command((param) =>
            {
                LogToMemory.Clear();
            },
            (e) =>
            {
                return !_isUploading;
            });

            _pushLogCommand = new Command
            (
                async (param) =>
                {
                    // Uploads only while the communication status is Connected. Otherwise the command
                    // ends without any feedback, and it also ends silently when the log is empty.
                    if (Coordinator.Instance.CommunicationStatus == BackendStatus.Connected)
                    {
                        #region checking log integrity

                        if (!LogToMemory.IsLogEmpty)
                        {
                            // The live Entries list itself is handed to DumpLog.
                            var entries = LogToMemory.Entries;
                            if (entries != null && entries.Count > 0)
                            {
                                // The flag is set and ChangeCanExecute is called on both commands
                                // before awaiting, so bound buttons disable and a second upload or
                                // a clear cannot start mid-upload.
                                _isUploading = true;
                                RaisePropertyChanged("IsUploading");
                                _pushLogCommand.ChangeCanExecute();
                                _clearLogCommand.ChangeCanExecute();

                                bool success;
                                // An exception from DumpLog is logged and treated as a failure, so
                                // the flag below is always reset and the alert still appears.
                                try
                                {
                                    success = await Coordinator.Instance.DumpLog(entries);
                                }
                                catch (Exception e)
                                {
                                    Logger.LogError(e, SR.DumpingLogError);
                                    success = false;
                                }

                                _isUploading = false;
                                RaisePropertyChanged("IsUploading");
                                _pushLogCommand.ChangeCanExecute();
                                _clearLogCommand.ChangeCanExecute();

                                if (success)
                                {
                                    await _dialogHelper.DisplayAlert("Upload", "Completed!");
                                }
                                else
                                {
                                    await _dialogHelper.DisplayAlert("Upload", "Failed");
                                }
                            }
                        }
                    }

                    #endregion
                },
                (e) =>
                {
                    return !_isUploading;
                }
            );

            // The static event holds a reference to this view model until Page_Disappearing
            // removes it.
            LogToMemory.LogChanged += LogChangedHandler;

            page.Disappearing += Page_Disappearing;
        }

        public ImageSource DeleteIcon
        {
            get
            {
                return ImageSource.FromResource(ImageHelper.GetDeleteIconResourceForCurrentResolution());
            }
        }

        public Command BackCommand
        {
            get
            {
                return _backCommand;
            }
        }

        public bool IsUploading
        {
            get
            {
                return _isUploading;
            }
        }

        public Command PushLogCommand
        {
            get
            {
                return _pushLogCommand;
            }
        }

        public Command ClearLogCommand
        {
            get
            {
                return _clearLogCommand;
            }
        }

        /// <summary>
        /// Rebuilt from scratch on every read. For example, entries "a" and "b" give LogHtmlHeader
        /// + "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;" + LogHtmlFooter. Entry text is inserted
        /// into the HTML as is.
        /// </summary>
        public string LogContent
        {
            get
            {
                var log = LogToMemory.Entries;
                if (log == null || log.Count == 0)
                {
                    return EmptyLogHtml;
                }

                var html = new StringBuilder(LogHtmlHeader);
                for (int i = 0; i < log.Count; i++)
                {
                    html.Append("<p>").Append(log[i])
                     .Append("</p>");
                }
                html.Append(LogHtmlFooter);

                return html.ToString();
            }
        }

        /// <summary>
        /// Runs once, because it removes itself. After that, log changes no longer refresh
        /// LogContent for this view model.
        /// </summary>
        void Page_Disappearing(object sender, EventArgs e)
        {
            ((Page)sender).Disappearing -= Page_Disappearing;

            LogToMemory.LogChanged -= LogChangedHandler;
        }

        /// <summary>
        /// Any add or clear simply makes the binding re-read the whole LogContent, on the UI thread:
        /// messages are logged from any thread.
        /// </summary>
        void LogChangedHandler(object sender, LogEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() => RaisePropertyChanged("LogContent"));
        }
    }
}
