/*
 * Console entry point that writes a license request file tied to this machine, choosing where to
 * save it from the arguments or the configured default. Each accepted argument pattern calls
 * CheckLicenseInformation.LicenseByMachineId and prints the path it returns, and any other input
 * prints usage. Exceptions are reported as a message instead of ending the program with an
 * unhandled error.
 */
using System;
using System.IO;
using SELRONIX.LicenseManager.Common;

namespace SELRONIX.LicenseManager.MachineIdGenerator
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("MachineIdGenerator - {0} - {1}", "JCOBridge", "2.4.6.0");
            try
            {
                // With no arguments, the configured request path is used and no extra data is
                // passed.
                if (args.Length == 0)
                {
                    string generatedFile = CheckLicenseInformation.LicenseByMachineId(MachineIdGeneratorConfiguration.LicenseRequestPath, null);
                    Console.WriteLine("License request generated in: {0}", generatedFile);
                    return;
                }
                else if (args.Length == 1 && Directory.Exists(args[0]))
                {
                    // A single argument must name an existing directory; otherwise execution falls
                    // through to the usage message.
                    string generatedFile = CheckLicenseInformation.LicenseByMachineId(args[0], null);
                    Console.WriteLine("License request generated in: {0}", generatedFile);
                    return;
                }
                else if (MachineIdGeneratorConfiguration.AcceptExtraInfo && args.Length == 2 && Directory.Exists(args[0]) && File.Exists(args[1]))
                {
                    // This two-argument form is accepted only when the configuration enables extra
                    // info, and args[1] must be an existing file.
                    string generatedFile = CheckLicenseInformation.LicenseByMachineId(args[0], args[1]);
                    Console.WriteLine("License request generated in: {0}", generatedFile);
                    return;
                }
                else
                {
                    // This is also reached when a given path does not exist, so a mistyped
                    // directory shows usage rather than an error.
                    Console.WriteLine("Usage MachineIdGenerator <path-to-save-file>"+(MachineIdGeneratorConfiguration.AcceptExtraInfo ? " <extra-data-file>" : string.Empty));
                }
            }
            catch (TypeInitializationException tie)
            {
                // A failing static initializer wraps the real cause, so its inner message is shown
                // when present.
                Console.WriteLine("A problem occurred: {0}", tie.InnerException != null ? tie.InnerException.Message : tie.Message);
            }
            catch (Exception exc)
            {
                // Errors are only printed, so Main still returns normally with exit code zero.
                Console.WriteLine("A problem occurred: {0}", exc.Message);
            }
        }
    }
}
