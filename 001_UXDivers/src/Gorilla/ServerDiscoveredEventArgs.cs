/*
 * Carries one newly discovered server from a discovery service to NewServerDiscovered handlers;
 * the server is set in the constructor and cannot be changed from outside.
 */
using System;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// Arguments detailing the discovery of a new server.
	/// </summary>
	public class ServerDiscoveredEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ServerDiscoveredEventArgs"/> class.
		/// </summary>
		/// <param name="server">The newly discovered server.</param>
		public ServerDiscoveredEventArgs(DiscoveredServer server)
		{
			Server = server;
		}

		/// <summary>
		/// Gets the newly discovered server.
		/// </summary>
		public DiscoveredServer Server { get; private set; }
	}
}
