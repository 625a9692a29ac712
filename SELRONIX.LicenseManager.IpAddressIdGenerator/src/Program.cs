/*
 * Console entry point that builds a license request tied to one IP address and prints the path
 * returned by CheckLicenseInformation.LicenseByIpAddress. The arguments are tested against four
 * shapes in order: an address alone, then a folder and an address. When the configuration allows
 * extra data, it also accepts an address and a data file, or a folder, an address and a data file.
 * Any other input prints usage and a table of the usable local addresses. Exceptions are caught
 * and shown as messages rather than ending the process with an error.
 */
using SELRONIX.LicenseManager.Common;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace SELRONIX.LicenseManager.IpAddressIdGenerator
{
    class Program
    {

        private static void Main(string[] args)
        {
            Console.WriteLine("IpAddressIdGenerator - {0} - {1}", "JCOBridge", "2.4.6.0");
            try
            {
                // A single valid address writes the request to the folder set in the
                // configuration.
                if (args.Length == 1 && IPAddress.TryParse(args[0], out IPAddress address))
                {
                    var res = CheckLicenseInformation.LicenseByIpAddress(IpAddressIdGeneratorConfiguration.LicenseRequestPath, address);
                    Console.WriteLine("License request generated in: {0}", res);
                }
                else if (args.Length == 2 && Directory.Exists(args[0]) && IPAddress.TryParse(args[1], out address))
                {
                    // The folder must already exist. If it does not, the arguments fall through to
                    // the later branches or to usage.
                    var res = CheckLicenseInformation.LicenseByIpAddress(args[0], address);
                    Console.WriteLine("License request generated in: {0}", res);
                }
                else if (IpAddressIdGeneratorConfiguration.AcceptExtraInfo && args.Length == 2 && IPAddress.TryParse(args[0], out address) && File.Exists(args[1]))
                {
                    // With no folder given, the request goes to the user's Documents folder. Two
                    // arguments only get here after the folder-and-address form has failed to
                    // match.
                    var res = CheckLicenseInformation.LicenseByIpAddress(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), address, args[1]);
                    Console.WriteLine("License request generated in: {0}", res);
                }
                else if (IpAddressIdGeneratorConfiguration.AcceptExtraInfo && args.Length == 3 && Directory.Exists(args[0]) && IPAddress.TryParse(args[1], out address) && File.Exists(args[2]))
                {
                    var res = CheckLicenseInformation.LicenseByIpAddress(args[0], address, args[2]);
                    Console.WriteLine("License request generated in: {0}", res);
                }
                else
                {
                    Console.WriteLine("Usage IpAddressIdGenerator [path-to-save-file] <ipv4-address-binding>" + (IpAddressIdGeneratorConfiguration.AcceptExtraInfo ? " <extra-data-file>" : string.Empty));
                    Console.WriteLine("Choose IP from the list below:");
                    var ips = CheckLicenseInformation.UsableIpAddress();
                    // The longest interface name sets the Name column width so the rows line up.
                    // For example, names "eth0" and "Wi-Fi 2" give a padded width of 7 + 1 = 8.
                    var longestNicName = 0;
                    foreach (var value in ips)
                    {
                        if (value.NetworkInterfaceName.Length > longestNicName) longestNicName = value.NetworkInterfaceName.Length;
                    }
                    Console.WriteLine("{0} {1} {2} {3}", "Type".PadRight(15), "Name".PadRight(longestNicName + 1), "Family".PadRight(15), "IP".PadRight(20));
                    foreach (var value in ips)
                    {
                        Console.WriteLine("{0} {1} {2} {3}", value.NetworkInterfaceType.ToString().PadRight(15, ' '), value.NetworkInterfaceName.PadRight(longestNicName + 1, ' '), value.IPAddress.AddressFamily.ToString().PadRight(15, ' '), value.IPAddress.ToString().PadRight(20, ' '));
                    }
                }
            }
            catch (TypeInitializationException tex)
            {
                // A failing static initializer wraps the real error, so its inner message is shown
                // when there is one.
                Console.WriteLine("A problem occurred: {0}", tex.InnerException != null ? tex.InnerException.Message : tex.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("A problem occurred: {0}", ex.Message);
            }
        }
    }
}
