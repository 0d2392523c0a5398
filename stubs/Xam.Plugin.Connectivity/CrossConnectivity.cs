// Stand-in for the Xam.Plugin.Connectivity package, which can't be had here: the device is connected
// while this machine has a network interface that is not down (loopback included, as the device's
// network points at this machine).
using System.Linq;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new MachineConnectivity();

        sealed class MachineConnectivity : IConnectivity
        {
            public bool IsConnected =>
                NetworkInterface.GetAllNetworkInterfaces().Any(x => x.OperationalStatus != OperationalStatus.Down);
        }
    }
}
