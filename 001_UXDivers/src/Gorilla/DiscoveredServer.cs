/*
 * Pairs a server's name with its address, both set only in the constructor; the connection view
 * model lists it, matches its name for auto-connect and connects to its address.
 */
using System;

namespace UXDivers.Gorilla
{
	/// <summary>
	/// A server that has been discovered by an <see cref="IBackendDiscovery"/> service.
	/// </summary>
	public class DiscoveredServer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DiscoveredServer"/> class.
		/// </summary>
		/// <param name="serverName">The name of the server.</param>
		/// <param name="serverAddress">The address of the server.</param>
		public DiscoveredServer(string serverName, Uri serverAddress)
		{
			Name = serverName;
			Address = serverAddress;
		}

		/// <summary>
		/// Gets the name of the server.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets the address of the server.
		/// </summary>
		public Uri Address { get; private set; }
	}
}
