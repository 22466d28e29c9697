using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SocketUtilities
{
    public static class HostInfos
    {
        /// <summary>
        /// Names of this machine's network adapters, in the order used by GetIpV4CardAddresse.
        /// </summary>
        public static List<string> AdaptaterList
        {
            get { return NetworkInterface.GetAllNetworkInterfaces().Select(adapter => adapter.Name).ToList(); }
        }

        /// <summary>
        /// IPv4 address of the adapter at that index, or the loopback address when it has none.
        /// </summary>
        public static string GetIpV4CardAddresse(int adapterIndex)
        {
            NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
            if (adapterIndex < 0 || adapterIndex >= adapters.Length)
            {
                return "127.0.0.1";
            }
            UnicastIPAddressInformation address = adapters[adapterIndex].GetIPProperties().UnicastAddresses
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? "127.0.0.1" : address.Address.ToString();
        }
    }
}
