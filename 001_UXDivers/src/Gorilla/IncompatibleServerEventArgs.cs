/*
 * Packages the details of an incompatible-server report for event subscribers. The private
 * constructor means instances come only from the three internal factory methods. Each factory
 * fixes Reason and fills only the properties that belong to that reason. The other properties keep
 * their defaults: null for the strings and false for SdkDisabled.
 */
using System;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Provides data for the <see cref="Coordinator.IncompatibleServer"/> event.
	/// </summary>
	public class IncompatibleServerEventArgs : EventArgs
	{
		/// <summary>
		/// Reason is the only value set here; the factories fill the remaining properties through
		/// object initializers, which the private setters allow inside this class.
		/// </summary>
		private IncompatibleServerEventArgs(IncompatibilityReason reason)
		{
			Reason = reason;
		}

		/// <summary>
		/// The reported server version. Only set if <see cref="Reason"/> is <see cref="IncompatibilityReason.Version"/>.
		/// </summary>
		public string ServerVersion { get; private set; }

		/// <summary>
		/// The reported server software name. Only set, if available and if <see cref="Reason"/> is <see cref="IncompatibilityReason.Version"/>.
		/// </summary>
		public string ServerName { get; private set; }

		/// <summary>
		/// The error message. Only set if <see cref="Reason"/> is <see cref="IncompatibilityReason.Error"/>.
		/// </summary>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// True, if the SDK should be considered disabled. Only set if <see cref="Reason"/> is <see cref="IncompatibilityReason.Feature"/>.
		/// </summary>
		public bool SdkDisabled { get; private set; }

		/// <summary>
		/// The reason for the incompatibility-
		/// </summary>
		public IncompatibilityReason Reason { get; private set; }

		/// <summary>
		/// Builds a Version report; serverName may be null when the server did not report a name.
		/// </summary>
		internal static IncompatibleServerEventArgs GetIncompatibleVersion(string version, string serverName)
		{
			return new IncompatibleServerEventArgs(IncompatibilityReason.Version) { ServerVersion = version, ServerName = serverName };
		}

		/// <summary>
		/// Builds an Error report that carries only the protocol error message.
		/// </summary>
		internal static IncompatibleServerEventArgs GetProtocolIncompatible(string errorMessage)
		{
			return new IncompatibleServerEventArgs(IncompatibilityReason.Error) { ErrorMessage = errorMessage };
		}

		/// <summary>
		/// Builds a Feature report; ServerVersion and ErrorMessage stay null.
		/// </summary>
		internal static IncompatibleServerEventArgs GetIncompatibleFeature(string serverName, bool sdkDisabled)
		{
			return new IncompatibleServerEventArgs(IncompatibilityReason.Feature) { ServerName = serverName, SdkDisabled = sdkDisabled };
		}
	}
}
