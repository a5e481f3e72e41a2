/*
 * Inspects the machine's network adapters: finds the one whose address the OS would use to reach a
 * host, re-reads an adapter by Id, and maps adapter types to ConnectionType values for
 * ConnectionTypeAvailable. Apart from the cached Interfaces array, each call queries the OS
 * afresh.
 */
using Torsalor.Logging;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Torsalor.Net
{
    public static class Connections
    {
        #region Connections
        private static NetworkInterface[] _interfaces;

        /// <summary>
        /// Filled on first read and never refreshed, so adapters added or removed later are not
        /// seen here; the methods below query the OS each time instead.
        /// </summary>
        public static NetworkInterface[] Interfaces { get => _interfaces ?? (_interfaces = NetworkInterface.GetAllNetworkInterfaces()); }

        /// <summary>
        /// Gets the interface that is used to reach <paramref name="remoteAddress"/>.
        /// </summary>
        public static NetworkInterface GetInterfaceForHost(string remoteAddress)
        {
            try
            {
                // Creating a UDP client with a host connects the socket, which makes the OS pick a
                // local address by routing without sending a datagram; the port only completes the
                // endpoint.
                using (UdpClient udpEndpoint = new UdpClient(remoteAddress, 1))
                {
                    IPAddress localIP = ((IPEndPoint)udpEndpoint.Client.LocalEndPoint).Address;
                    // Returns the first adapter that owns that local address, or null if none
                    // does.
                    return NetworkInterface.GetAllNetworkInterfaces()
                        .Select(nic => new { nic, ipProps = nic.GetIPProperties() })
                        .Where(b => b.ipProps.UnicastAddresses.Any(p => p.Address.Equals(localIP)))
                        .Select(b => b.nic)
                        .FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                // A failing name lookup or socket connect ends here, and callers get null just as
                // when no adapter matches.
                Logger.DefaultInstance.Write($"Unable to get interface for host '{remoteAddress}': {ex}", "connections");
                return null;
            }
        }

        /// <summary>
        /// Updates network interface with current network interface information.
        /// </summary>
        public static void UpdateInterface(ref NetworkInterface nic)
        {
            string id = nic.Id;
            // Replaces the caller's reference; if no adapter with that Id exists any more, nic
            // becomes null.
            nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Id.Equals(id));
        }

        /// <summary>
        /// True when any adapter of that type is present.
        /// </summary>
        public static bool ConnectionTypeAvailable(ConnectionType type)
        {
            return NetworkInterface.GetAllNetworkInterfaces().Any(nic => nic.GetConnectionType() == type);
        }

        /// <summary>
        /// Both WWAN types map to Data; every other adapter type, loopback included, is Unknown.
        /// </summary>
        public static ConnectionType GetConnectionType(this NetworkInterface nic)
        {
            switch (nic.NetworkInterfaceType)
            {
                case NetworkInterfaceType.Ethernet:
                    return ConnectionType.Ethernet;
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionType.WiFi;
                case NetworkInterfaceType.Wwanpp2:
                case NetworkInterfaceType.Wwanpp:
                    return ConnectionType.Data;
                default:
                    return ConnectionType.Unknown;
            }
        }
        #endregion
    }
}
