/*
 * Reports the type, expiry date and optional embedded text of a license found at a directory taken
 * from the command line or, when there are no arguments, from configuration. The license check
 * either returns its results or throws, and each specific exception is mapped to its own console
 * message. An outer handler catches failures raised before or outside that check.
 */
using SELRONIX.LicenseManager.Common;
using System;
using System.IO;
using System.Security;

namespace SELRONIX.LicenseManager.LicenseViewer
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("LicenseViewer - {0} - {1}", "JCOBridge", "2.4.6.0");
            try
            {
                string pathToCheck = string.Empty;
                // The single argument must be an existing directory; a file path, a missing path
                // or extra arguments all print usage and exit.
                if (args.Length == 0)
                {
                    pathToCheck = LicenseViewerConfiguration.OpenFileDialogInitialDirectory;
                }
                else if (args.Length == 1 && Directory.Exists(args[0]))
                {
                    pathToCheck = args[0];
                }
                else
                {
                    Console.WriteLine("Usage LicenseViewer <license-filename or directory>");
                    return;
                }

                try
                {
                    DataLicenseType licType;
                    byte[] extraInfo;
                    // Failures arrive as exceptions, so the catch blocks below, ordered from
                    // specific to general, decide what is printed.
                    CheckLicenseInformation.CheckLicense(pathToCheck, out DateTime expirationDate, out licType, out extraInfo);

                    Console.WriteLine("License type is {0}", licType);
                    Console.WriteLine("Expires on {0}", expirationDate);
                    if (LicenseViewerConfiguration.AcceptExtraInfo && extraInfo != null && extraInfo.Length > 0)
                    {
                        Console.WriteLine("Extra information within license:");
                        try
                        {
                            // Round-tripping through a file lets File.ReadAllText choose the text
                            // encoding from the bytes, so a byte-order mark is honoured.
                            string tempFile = Path.GetTempFileName();
                            File.WriteAllBytes(tempFile, extraInfo);
                            Console.WriteLine(File.ReadAllText(tempFile));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Failed to get extra information. Reason is {0}", ex.Message);
                        }
                    }
                }
                catch (MissingLicenseFileException ex)
                {
                    Console.WriteLine("LICENSE FILE NOT FOUND IN {0}", ex.LicensePath);
                }
                catch (CorruptedLicenseFileException)
                {
                    InvalidLicenseType invalidReason;
                    // The corruption exception carries no detail, so the same path is checked a
                    // second time to get a readable reason.
                    string failureReason = CheckLicenseInformation.TestLicenseFailReason(pathToCheck, out invalidReason);
                    Console.WriteLine("INVALID LICENSE FILE: {0}", failureReason);
                }
                catch (ExpiredLicenseException ex)
                {
                    Console.WriteLine("EXPIRED LICENSE FILE ON {0}", ex.ExprirationDate);
                }
                catch (SecurityException)
                {
                    Console.WriteLine("INVALID LICENSE FILE");
                }
                catch (Exception ex)
                {
                    Console.WriteLine("ERROR OCCURRED: {0}", ex.Message);
                }
            }
            catch (TypeInitializationException tie)
            {
                Console.WriteLine("A problem occurred: {0}", tie.InnerException != null ? tie.InnerException.Message : tie.Message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("A problem occurred: {0}", ex.Message);
            }
        }
    }
}
