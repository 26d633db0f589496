/*
 * Drives the connection screen: it tracks a four-step connection state, lists servers reported by
 * a platform discovery service, and mirrors the coordinator's status changes and errors into one
 * modal dialog's title, texts, error mode and progress. The constructor subscribes to coordinator
 * events and may start discovery. Status and error events are handled on the main thread, where
 * ChangeToState refreshes the derived flags and command availability. Every connect path stops
 * discovery first, and each stop drops the service reference, so the next start looks the service
 * up again and reapplies its intervals. When the visual page changes, all coordinator handlers are
 * removed and discovery stops.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using DefaultAppConnector;

namespace UXDivers.Gorilla
{
	[SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
	class ConnectPageViewModel : ViewModelBase
	{
		/// <summary>
		/// Created once in the constructor; ChangeToState calls ChangeCanExecute on four of them so
		/// bound buttons re-query CanDisconnect and CanShowSettings after every state change.
		/// </summary>
		readonly Command _connectCommand;
		readonly Command _disconnectCommand;
		readonly Command _cancelCommand;
		readonly Command _startDiscoveringCommand;
		readonly Command _settingsCommand;
		readonly Command _okCommand;

		/// <summary>
		/// Bound to the server list; cleared when discovery starts and appended to by
		/// ProcessDiscoveredServer, so it holds the servers reported since the last start.
		/// </summary>
		readonly ObservableCollection<DiscoveredServerViewModel> _discoveredServers;
		/// <summary>
		/// Null until InitDiscoveryService runs and again after each StopDiscoveryService; OnSleep
		/// and GetServerName use that null to tell whether a service is held.
		/// </summary>
		IBackendDiscovery _discoveryService;

		/// <summary>
		/// After construction only ChangeToState writes this, always on the main thread from
		/// OnStatusChanged.
		/// </summary>
		States _state;
		string _manualServerAddress;

		/// <summary>
		/// Starts from the configured auto-discovery flag; StartDiscoveringServers sets it to true.
		/// It decides whether a disconnect restarts discovery.
		/// </summary>
		bool _isServerDiscoveryEnabled;
		DiscoveredServerViewModel _selectedServer;
		string _connectedServerName;

		/// <summary>
		/// ShowModal sets all of these, while HideModal only clears visibility, so the old texts
		/// stay until the next ShowModal.
		/// </summary>
		bool _isModalVisible;
		string _modalTitle;
		string _modalPrimary;
		string _modalSecondary;
		bool _modalErrorMode;
		double _modalProgress;

		public ConnectPageViewModel(Action showSettings, Func<Images, ImageSource> imageResolver, string applicationTitle, string version, Color? navigationBarColor)
			: base(imageResolver, applicationTitle, version, navigationBarColor)
		{
			// Discovery service
			_isServerDiscoveryEnabled = Coordinator.Instance.Config.AutoDiscovery;
			_state = States.Disconnected; // initial state

			// Prefills the typed address with the authority (host and port) of the most likely
			// earlier server; with none the field stays null and Connect does nothing until the
			// user types.
			var lastConnectedAddress = Coordinator.Instance.Config.GetMostLikelyServerAddress();
			if (lastConnectedAddress != null)
			{
				ManualServerAddress = lastConnectedAddress.Authority;
			}

			_connectCommand = new Command(Connect);
			_disconnectCommand = new Command(Disconnect, CanDisconnect);
			_cancelCommand = new Command(CancelConnection);
			_startDiscoveringCommand = new Command(StartDiscoveringServers);
			// CanShowSettings keeps settings disabled while Connecting or in Handshake.
			_settingsCommand = new Command(() => showSettings(), CanShowSettings);

			_discoveredServers = new ObservableCollection<DiscoveredServerViewModel>();

			_okCommand = new Command(ModalAcknowladge);

			// Each handler added here is removed in OnVisualPageChanged; a new subscription must
			// be removed there too, or the coordinator keeps calling this view model.
			Coordinator.Instance.CommunicationStatusChanged += OnStatusChanged;
			Coordinator.Instance.CommunicationError += OnCommunicationError;
			Coordinator.Instance.TargetUpdateBeforeVisualUpdate += OnVisualPageChanged;
			Coordinator.Instance.BeforeShowConnectionPage += OnVisualPageChanged;
			Coordinator.Instance.IncompatibleServer += OnIncompatibleServer;
			Coordinator.Instance.OnSleep += OnSleep;
			Coordinator.Instance.OnWakeUp += OnWakeUp;

			// Discovery is not started while the app sleeps; OnWakeUp starts it later if
			// auto-discovery is configured.
			if (_isServerDiscoveryEnabled && !Coordinator.Instance.IsSleep)
			{
				StartDiscoveryService();
			}
		}

		#region Properties

		public string Title
		{
			get
			{
				// Order matters: a title passed to the constructor wins, then the SDK title when
				// the environment reports SDK mode, else the default title.
				if (ApplicationTitle != null)
					return ApplicationTitle;
			
				if (EnvironmentInfo != null && EnvironmentInfo.IsSdk)
					return SR.TitleSDK;

				return SR.Title;
			}
		}

		public bool IsConnected
		{
			get { return _state == States.Connected; }
		}

		/// <summary>
		/// True in Disconnected, Connecting and Handshake alike.
		/// </summary>
		public bool IsWaitingForServer
		{
			get { return _state != States.Connected; }
		}

		public bool IsWaitingForServerAndNoServerDiscoveredYet
		{
			get
			{
				// The collection does not notify these combined flags, so every path that changes
				// the list or the state raises them by name.
				return IsWaitingForServer && (_discoveredServers == null || _discoveredServers.Count == 0);
			}
		}

		public bool IsWaitingForServerAndServerDiscovered
		{
			get
			{
				return IsWaitingForServer && (_discoveredServers != null && _discoveredServers.Count > 0);
			}
		}

		public bool IsWaitingForServerAndAutoDiscoveryOff
		{
			get
			{
				return IsWaitingForServer && !_isServerDiscoveryEnabled;
			}
		}

		public ObservableCollection<DiscoveredServerViewModel> DiscoveredServers
		{
			get { return _discoveredServers; }
		}

		public DiscoveredServerViewModel SelectedServer
		{
			get
			{
				return _selectedServer;
			}
			set
			{
				// The equality check also ends the recursion caused by the reset to null below.
				if (_selectedServer != value)
				{
					_selectedServer = value;
					RaisePropertyChanged();

					// When an element is actually selected
					if (value != null)
					{
						// Taps while a connection is in progress or open only clear the selection.
						if (Coordinator.Instance.CommunicationStatus == BackendStatus.Disconnected)
						{
							// Better to stop service before connecting or will receive "Stop" event after
							StopDiscoveryService();

							Coordinator.Instance.Connect(value.AddressUri, true);
						}

						// Always clear selection for being able to connect to server selected again
						SelectedServer = null;
					}
				}	
			}
		}

		public string ManualServerAddress
		{
			get
			{
				return _manualServerAddress;
			}
			set
			{
				_manualServerAddress = value;
				RaisePropertyChanged();
			}
		}

		public string ConnectedServerName
		{
			get
			{
				return _connectedServerName;
			}
			set
			{
				_connectedServerName = value;
				RaisePropertyChanged();
			}
		}

		public bool IsModalVisible
		{
			get
			{
				return _isModalVisible;
			}
			set
			{
				_isModalVisible = value;
				RaisePropertyChanged();
			}
		}

		public string ModalTitle
		{
			get
			{
				return _modalTitle;
			}
			set
			{
				_modalTitle = value;
				RaisePropertyChanged();
			}
		}

		public string ModalPrimary
		{
			get
			{
				return _modalPrimary;
			}
			set
			{
				_modalPrimary = value;
				RaisePropertyChanged();
			}
		}

		public string ModalSecondary
		{
			get
			{
				return _modalSecondary;
			}
			set
			{
				_modalSecondary = value;
				RaisePropertyChanged();
			}
		}

		public double ModalProgress
		{
			get
			{
				return _modalProgress;
			}
			set
			{
				_modalProgress = value;
				RaisePropertyChanged();
			}
		}

		public bool ModalErrorMode
		{
			get
			{
				return _modalErrorMode;
			}
			set
			{
				_modalErrorMode = value;
				RaisePropertyChanged();
				// ModalInfoMode, ModalTextColor and ModalIcon are computed from this flag, so
				// their change notices are raised here by name.
				RaisePropertyChanged("ModalInfoMode");
				RaisePropertyChanged("ModalTextColor");
				RaisePropertyChanged("ModalIcon");
			}
		}

		public bool ModalInfoMode
		{
			get { return !_modalErrorMode; }
		}

		public ImageSource ModalIcon
		{
			get { return ImageSource.FromResource(_modalErrorMode ? ImageHelper.GetIconServerErrorOnListForCurrentResolution() : ImageHelper.GetIconServerOnListForCurrentResolution()); }
		}

		public Color ModalTextColor
		{
			get { return _modalErrorMode ? Color.FromHex("#D0021B") : Color.Black; }
		}

		public ImageSource SettingsIcon
		{
			get { return ImageSource.FromResource(ImageHelper.GetToolbarGearIconForCurrentResolution()); }
		}

		public ImageSource DiscoveredServersEmptyIcon
		{
			get { return ImageSource.FromResource(ImageHelper.GetDiscoveredServersEmptyForCurrentResolution()); }
		}

		public ImageSource DeviceConnectedSuccessIcon
		{
			get { return ImageSource.FromResource(ImageHelper.GetDeviceConnectedForCurrentResolution()); }
		}

		public Command ConnectCommand
		{
			get { return _connectCommand; }
		}

		public Command DisconnectCommand
		{
			get { return _disconnectCommand; }
		}

		public Command CancelCommand
		{
			get { return _cancelCommand; }
		}

		public Command SettingsCommand
		{
			get { return _settingsCommand; }
		}

		public Command StartDiscoveringCommand
		{
			get { return _startDiscoveringCommand; }
		}

		public Command OkCommand
		{
			get { return _okCommand; }
		}

		#endregion

		#region Commands

		void Connect()
		{
			if (_state != States.Disconnected)
				return;
			if(string.IsNullOrEmpty(ManualServerAddress))
				return;
			Uri address;
			if (!Uri.TryCreate(string.Format("http://{0}", ManualServerAddress), UriKind.Absolute, out address))
			{
				ShowModal(SR.ErrorDialogTitle, string.Format(SR.ResolutionError, ManualServerAddress), null, true);
				return;
			}

			// Probably not discovered but throws exception, so calling it due double check
			StopDiscoveryService();

			Coordinator.Instance.Connect(address, true);
		}

		bool CanDisconnect()
		{
			return _state == States.Connected;
		}

		void Disconnect()
		{
			Coordinator.Instance.Disconnect(true);
		}

		void CancelConnection()
		{
			// Only disconnects while the coordinator is still Connecting or in Handshake; in any
			// other status it just hides the modal.
			if (Coordinator.Instance.CommunicationStatus == BackendStatus.Connecting ||
				Coordinator.Instance.CommunicationStatus == BackendStatus.Handshake)
			{
				Coordinator.Instance.Disconnect(true);
			}
			HideModal();
		}

		bool CanShowSettings()
		{
			return _state == States.Connected || _state == States.Disconnected;
		}

		void StartDiscoveringServers()
		{
			// Keeps discovery on for the rest of this view model's life, so later disconnects
			// restart it as well.
			_isServerDiscoveryEnabled = true;
			_discoveredServers.Clear();

			// Do not process, since items are not discovered yet
			RaisePropertyChanged("IsWaitingForServerAndServerDiscovered");
			RaisePropertyChanged("IsWaitingForServerAndAutoDiscoveryOff");
			RaisePropertyChanged("IsWaitingForServerAndNoServerDiscoveredYet");
			RaisePropertyChanged("DiscoveredServers");

			StartDiscoveryService();
		}

		void ModalAcknowladge()
		{
			HideModal();
		}

		#endregion

		#region Events Processing

		void OnStatusChanged(object sender, CommunicationStatusChangedEventArgs e)
		{
			// Bound properties and state are touched only inside this main-thread callback.
			Device.BeginInvokeOnMainThread(() =>
			{
				switch (e.NewStatus)
				{
					case BackendStatus.Connected:
						// Connected: discovery stops, the dialog closes and the state flips, so
						// the connected view replaces the waiting views.
						ConnectedServerName = e.ServerAddress.Authority;
						StopDiscoveryService();
						HideModal();
						ChangeToState(States.Connected);
						break;

					case BackendStatus.Handshake:
						// Keeps the connecting dialog's title and primary text and moves its
						// progress from the 0.2 set by ShowModal to 0.6.
						ModalSecondary = SR.HandshakeMessage;
						ModalProgress = 0.6;
						ChangeToState(States.Handshake);
						break;

					case BackendStatus.Disconnected:
						// An open error dialog is left showing so it can still be read; only an
						// info dialog is hidden.
						if (!ModalErrorMode)
							HideModal();

						if (_isServerDiscoveryEnabled)
							StartDiscoveringServers();

						ChangeToState(States.Disconnected);
						break;

					case BackendStatus.Connecting:
						var serverName = GetServerName(e.ServerAddress);
						serverName = serverName == null ? e.ServerAddress.AbsoluteUri : String.Format("{0} ({1})", serverName, e.ServerAddress);
						ShowModal(SR.ConnectingDialogTitle, string.Format(SR.ConnectingDialogPrimary, serverName), SR.ConnectingDialogSecondary, false);
						ChangeToState(States.Connecting);
						break;
				}
			});
		}

		/// <summary>
		/// Single writer of _state after construction: it raises each state-derived flag and
		/// re-queries command availability so bindings and buttons follow.
		/// </summary>
		void ChangeToState(States state)
		{
			_state = state;

			RaisePropertyChanged("IsConnected");
			RaisePropertyChanged("IsWaitingForServer");
			RaisePropertyChanged("IsWaitingForServerAndServerDiscovered");
			RaisePropertyChanged("IsWaitingForServerAndAutoDiscoveryOff");
			RaisePropertyChanged("IsWaitingForServerAndNoServerDiscoveredYet");

			_connectCommand.ChangeCanExecute();
			_disconnectCommand.ChangeCanExecute();
			_cancelCommand.ChangeCanExecute();
			_settingsCommand.ChangeCanExecute();
		}

		/// <summary>
		/// One modal serves both progress and errors; progress restarts at 0.2 on every call, and
		/// error callers pass a null secondary text.
		/// </summary>
		void ShowModal(string title, string primary, string secondary, bool errorMode)
		{
			IsModalVisible = true;
			ModalTitle = title;
			ModalPrimary = primary;
			ModalSecondary = secondary;
			ModalErrorMode = errorMode;
			ModalProgress = 0.2;
		}

		void HideModal()
		{
			IsModalVisible = false;
		}

		void OnIncompatibleServer(object sender, IncompatibleServerEventArgs e)
		{
			string message;
			// The message is built on the calling thread and only the dialog update is posted to
			// the main thread.
			switch (e.Reason)
			{
				case IncompatibilityReason.Version:
					message = $"Incompatible server version {e.ServerVersion} ({e.ServerName})";
					break;
				case IncompatibilityReason.Error:
					message = $"Error in handshake protocol ({e.ErrorMessage})";
					break;
				case IncompatibilityReason.Feature:
					message = $"Can't connect to the server since SDK feature is not available.";
					break;
				default:
					message = "Can't connect to the server, server seems to be incompatible.";
					break;
			}

			Device.BeginInvokeOnMainThread(() => ShowModal(SR.ErrorDialogTitle, message, null, true));
		}

		void OnCommunicationError(object sender, CommunicationErrorEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				string message;
				// The first matching cause wins: resolution error, then connection failure, then
				// the exception message, then the generic text.
				if (e.IsResolutionError)
				{
					message = string.Format(SR.ResolutionError, Coordinator.Instance.CurrentServerAddress);
				}
				else if (e.IsConnectionFailure)
				{
					message = string.Format(SR.ConnectionFailure);
				}
				else if (e.Exception != null)
				{
					// The format's {0}{1} puts a newline before the exception message, so the
					// message starts on its own line inside the parentheses.
					message = string.Format(SR.GenericCommunicationError, Environment.NewLine, e.Exception.Message);
				}
				else
				{
					message = SR.GenericServerConnectionError;
				}

				ShowModal(SR.ErrorDialogTitle, message, 
					null,
					true);
			});
		}

		/// <summary>
		/// Detaches from every coordinator event and stops discovery; nothing here subscribes again
		/// afterwards.
		/// </summary>
		void OnVisualPageChanged(object sender, EventArgs e)
		{
			Coordinator.Instance.CommunicationStatusChanged -= OnStatusChanged;
			Coordinator.Instance.CommunicationError -= OnCommunicationError;
			Coordinator.Instance.TargetUpdateBeforeVisualUpdate -= OnVisualPageChanged;
			Coordinator.Instance.BeforeShowConnectionPage -= OnVisualPageChanged;
			Coordinator.Instance.IncompatibleServer -= OnIncompatibleServer;
			Coordinator.Instance.OnSleep -= OnSleep;
			Coordinator.Instance.OnWakeUp -= OnWakeUp;

			StopDiscoveryService();
		}

		void NewServerDiscovered(object sender, ServerDiscoveredEventArgs e)
		{
			// Discovery reports on its own thread; the bound list changes on the main thread only.
			Device.BeginInvokeOnMainThread(() => ProcessDiscoveredServer(e.Server));
		}

		void ProcessDiscoveredServer(DiscoveredServer server)
		{
			_discoveredServers.Add(new DiscoveredServerViewModel(server));

			// Auto-connect needs all four: auto-connect on, a target name set, an exact
			// case-sensitive name match and a disconnected coordinator.
			if (Coordinator.Instance.Config.AutoConnect &&
				Coordinator.Instance.Config.AutoDiscoveryTargetServerName != null &&
				String.Equals(server.Name, Coordinator.Instance.Config.AutoDiscoveryTargetServerName) &&
				Coordinator.Instance.CommunicationStatus == BackendStatus.Disconnected)
			{
				// Connect automatically
				StopDiscoveryService();
				Coordinator.Instance.Connect(server.Address, false);
			}

			// The flags are raised on the main thread after the item has been added.
			Device.BeginInvokeOnMainThread(() =>
			{
				RaisePropertyChanged("DiscoveredServers");
				RaisePropertyChanged("IsWaitingForServerAndServerDiscovered");
				RaisePropertyChanged("IsWaitingForServerAndNoServerDiscoveredYet");
				RaisePropertyChanged("IsWaitingForServerAndAutoDiscoveryOff");
			});
		}

		/// <summary>
		/// Linear search by Uri equality over the service's current servers; null when no service
		/// is held or nothing matches.
		/// </summary>
		string GetServerName(Uri address)
		{
			if (_discoveryService != null)
			{
				foreach (var server in _discoveryService.Servers)
				{
					if (address.Equals(server.Address))
					{
						return server.Name;
					}
				}
			}

			return null;
		}

		void OnSleep(object sender, EventArgs e)
		{
			if (_discoveryService != null)
			{
				StopDiscoveryService();
			}
		}

		void OnWakeUp(object sender, EventArgs e)
		{
			// Reads the configured flag rather than _isServerDiscoveryEnabled, so discovery
			// started from the command resumes after sleep only if auto-discovery is configured.
			if (Coordinator.Instance.Config.AutoDiscovery)
			{
				StartDiscoveryService();
			}
		}

		#endregion

		/// <summary>
		/// Runs its body only while no service is held; a missing platform registration raises a
		/// critical exception instead of leaving the field null.
		/// </summary>
		void InitDiscoveryService()
		{
			if (_discoveryService == null)
			{
				_discoveryService = DependencyService.Get<IBackendDiscovery>(DependencyFetchTarget.GlobalInstance);
				if (_discoveryService == null)
				{
					throw new GorillaCriticalException(String.Format(SR.PlatformSpecificServiceNotFound, "BackendDiscovery"));
				}

				var config = Coordinator.Instance.Config;

				_discoveryService.BroadcastInterval = config.DiscoveryBroadcastInterval;
				_discoveryService.ResponseWaitInterval = config.DiscoveryResponseWaitInterval;
			}
		}

		void StartDiscoveryService()
		{
			Logger.LogVerbose("[Discovery] StartDiscoveryService");

			InitDiscoveryService();

			// An early return when already discovering keeps the handler from being attached
			// twice.
			if (_discoveryService.IsDiscovering)
				return;

			// Cleared before subscribing so servers from an earlier run do not linger.
			_discoveredServers.Clear();

			_discoveryService.NewServerDiscovered += NewServerDiscovered;
			_discoveryService.Start(Coordinator.Instance.Config.AutoDiscoveryPort);
		}

		void StopDiscoveryService()
		{
			// With no service held it does nothing, so callers stop discovery before every connect
			// without checking.
			if (_discoveryService == null)
				return;

			Logger.LogVerbose("[Discovery] StopDiscoveryService");

			// Detached before Stop so late discoveries no longer reach the list.
			_discoveryService.NewServerDiscovered -= NewServerDiscovered;

			try
			{
				_discoveryService.Stop();
			}
			catch (Exception ex)
			{
				// A Stop failure is logged, reported, then passed to ElevateIfCritical; if that
				// returns, the field below is still cleared.
				Logger.LogError(ex, "Stopping discovery service");
				UnhandledExceptionReporter.ReportException(SR.TearDownDiscoveryError, ex).Forget("");
				GorillaCriticalException.ElevateIfCritical(ex);
			}

			_discoveryService = null;
		}

		/// <summary>
		/// The states OnStatusChanged moves between, one for each BackendStatus it handles.
		/// </summary>
		enum States
		{
			Disconnected,
			Connecting,
			Handshake,
			Connected
		}
	}
}
