// Stand-in for Unity's engine (UnityEngine): Network.player, this machine's address on the local network.
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace UnityEngine
{
    public static class Network
    {
        public static NetworkPlayer player { get { return new NetworkPlayer(LocalAddress()); } }

        static string LocalAddress()
        {
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    foreach (UnicastIPAddressInformation a in ni.GetIPProperties().UnicastAddresses)
                        if (a.Address.AddressFamily == AddressFamily.InterNetwork) return a.Address.ToString();
                }
            }
            catch (NetworkInformationException) { }
            return IPAddress.Loopback.ToString();
        }
    }

    public struct NetworkPlayer
    {
        readonly string _ipAddress;
        internal NetworkPlayer(string ipAddress) { _ipAddress = ipAddress; }
        public string ipAddress { get { return _ipAddress; } }
    }
}
