/*
 * One row of the discovered servers list: the server's name and address.
 */
using System;

namespace UXDivers.Gorilla
{
    internal class DiscoveredServerViewModel
    {
        public DiscoveredServerViewModel(DiscoveredServer server)
        {
            Name = server.Name;
            AddressUri = server.Address;
        }

        public string Name { get; private set; }

        public Uri AddressUri { get; private set; }

        /// <summary>
        /// Host and port, as the user would type it.
        /// </summary>
        public string Address
        {
            get { return AddressUri == null ? null : AddressUri.Authority; }
        }
    }
}
