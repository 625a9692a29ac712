using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace SELRONIX.LicenseManager.Common
{
    /// <summary>
    /// A little class to log relevant network interface
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class IPMacPair
    { 
        /// <summary>
        /// Built only inside this assembly; the virtual interface test runs once, here.
        /// </summary>
        internal IPMacPair(OperationalStatus operationalStatus, NetworkInterfaceType networkInterfaceType, string networkInterfaceName, IPAddress ipAddress, byte[] macAddress)
        {
            OperationalStatus = operationalStatus;
            NetworkInterfaceType = networkInterfaceType;
            NetworkInterfaceName = networkInterfaceName;
            IPAddress = ipAddress;
            MACAddress = macAddress;

            // Runs after the fields are set, because the test reads them.
            TestForVirtualInterface();
        }

        /// <summary>
        /// Operational status for the interfaces that provides IPAddress
        /// </summary>
        public OperationalStatus OperationalStatus { get; private set; }
        /// <summary>
        /// NetworkInterfaceType for the interfaces that provides IPAddress
        /// </summary>
        public NetworkInterfaceType NetworkInterfaceType { get; private set; }
        /// <summary>
        /// Name of the NetworkInterface
        /// </summary>
        public string NetworkInterfaceName { get; private set; }
        /// <summary>
        /// The IPAddress returned by the interface
        /// </summary>
        public IPAddress IPAddress { get; private set; }
        /// <summary>
        /// MAC “Physical Address” to the network interface.
        /// </summary>
        public byte[] MACAddress { get; private set; }

        /// <summary>
        /// If the <see cref="NetworkInterfaceType"/> is a virtual one.
        /// </summary>
        public bool IsVirtualInterface { get; private set; }

        /// <summary>
        /// Sets IsVirtualInterface from the stored interface data.
        /// </summary>
        private void TestForVirtualInterface()
        {
            // Host-side adapters of hypervisors and containers are known by their name; an adapter
            // without a hardware address cannot bind a licence. The MAC prefix is not used, so the
            // paravirtual card of a guest (virtio, vmxnet, locally administered MAC) stays usable.
            var name = (NetworkInterfaceName ?? string.Empty).ToLowerInvariant();
            IsVirtualInterface = MACAddress == null || MACAddress.All(b => b == 0)
                || new[] { "veth", "virtualbox", "vmware", "vmnet", "vboxnet", "docker", "virbr", "br-", "lxcbr", "tap" }.Any(name.StartsWith);
        }
    }
}
