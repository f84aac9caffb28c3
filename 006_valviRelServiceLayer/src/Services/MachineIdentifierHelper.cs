/*
 * Derives a machine identifier as the lowercase hex SHA-256 of one network adapter's physical
 * address. Adapters are ranked by type, with the wired Ethernet variants first and then Wi-Fi; all
 * other types are excluded. Ties are broken by adapter Id, and the first adapter is hashed. When
 * none qualify, the warning callback receives every adapter's type and the caller's default is
 * returned.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;

namespace valviRel.ServiceLayer.Services
{
    public static class MachineIdentifierHelper
    {
        public static string GetMachineIdentifier(Action<string> fnRaiseWarning, Func<string?> fnOnFailNetworkProvideDefault)
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            
            // Wired types rank by their enum value, for example Ethernet 6 and GigabitEthernet
            // 117, and Wi-Fi ranks at 1071. Wired adapters therefore always come before wireless
            // ones, and adapters of equal rank are ordered by Id for a repeatable choice.
            var networkInterface = networkInterfaces
                .Select(x => new
                {
                    netInt = x,
                    key = _GetPhysicalNetworkOrderKey(x.NetworkInterfaceType),
                })
                .Where(x => x.key != null)
                .OrderBy(x => x.key)
                .ThenBy(x => x.netInt.Id)
                .Select(x => x.netInt)
                .FirstOrDefault();

            // the lowest key will be the most physical of the physical network ids
            // if that fails then get the first physical id
            if (networkInterface != null)
            {
                return HashingHelpers.HashBytes(networkInterface.GetPhysicalAddress().GetAddressBytes());
            }
            
            // Adapter types are joined one per line, for example "Loopback\nTunnel", to show in
            // the warning why nothing qualified.
            var networkInterfaceIds = string.Join("\n", networkInterfaces
                .Select(x => x.NetworkInterfaceType.ToString())
                .ToArray());
            
            fnRaiseWarning($"Could not find any physical Network Devices from:\n{networkInterfaceIds}");
            return fnOnFailNetworkProvideDefault();
        }
        
        private static int? _GetPhysicalNetworkOrderKey(NetworkInterfaceType type)
        {
            switch (type)
            {
                // Physical interfaces
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.GigabitEthernet:
                    return (int) type;
                
                default:
                {
                    if (type == NetworkInterfaceType.Wireless80211)
                    {
                        // Wireless80211 is 71, so its key is 1071, above the largest wired key of
                        // 117.
                        return 1000 + (int) type;
                    }
                    // Null excludes the adapter from selection entirely.
                    return null;
                }
            }
        }

        private static class HashingHelpers
        {
            public static string HashBytes(byte[] data)
            {
                using var sha256 = SHA256.Create();
                var hash = sha256.ComputeHash(data);

                // Each of the 32 hash bytes becomes two lowercase hex characters, giving a
                // 64-character string.
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                {
                    sb.AppendFormat("{0:x2}", b);
                }

                return sb.ToString();
            }
        }
    }
}
