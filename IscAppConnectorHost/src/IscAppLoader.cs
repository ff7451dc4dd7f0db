/*
 * Entry point that reads the app library path and the connector app address from the command line.
 * It creates an IscAppConnectorHost for that address with port 52162, loads the library into it,
 * and then blocks until the host's AppState reaches Exit. Each failure before the wait is logged
 * and ends the process with exit code 1, and a normal end returns 0.
 */
using System;
using System.Net;
using System.Reflection;
using System.Threading;

namespace IscAppConnectorHost
{
    public class IscAppLoader
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static int Main(string[] args)
        {
            // Logging is configured first, from the file named by the log4net.Config app setting,
            // so every later message goes through it.
            log4net.Config.XmlConfigurator.Configure(new System.IO.FileInfo(System.Configuration.ConfigurationManager.AppSettings["log4net.Config"]));

            Log.Info("Main(): pelrivik Smart Connect .NET ConnectorHost");

            // Log complete command line
            var sCommandLine = "";
            for (var i = 1; i <= args.Length; i++)
                sCommandLine += "[" + i + "]  " + args[i - 1] + "  ";
            Console.WriteLine(sCommandLine);
            Log.Info($"Main(): Parameters: {sCommandLine}");

            // Default values
            var sLibraryFilename = string.Empty;
            var ipAddressConnectorApp = string.Empty;
            
            // Interpret command line
            try
            {
                ParseCommandLine(args, ref sLibraryFilename, ref ipAddressConnectorApp);
            }
            catch (Exception ex)
            {
                Log.Error("Main(): Failed to parse command line: " + ex.Message);
                Console.WriteLine("Main(): Failed to parse command line: " + ex.Message);
                return 1;
            }

            // Host names are not resolved; only literal address text passes, otherwise the process
            // ends with code 1.
            if (!IPAddress.TryParse(ipAddressConnectorApp, out var ipAddress))
            {
                var sMsg = $"Main(): Failed to parse IPAddress: {ipAddressConnectorApp}";
                Log.Error(sMsg);
                return 1;
            }

            IscAppConnectorHost host;
            try
            {
                host = new IscAppConnectorHost(ipAddress, 52162);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message);
                return 1;
            }

            try
            {
                host.Load(sLibraryFilename);
            }
            catch (Exception ex)
            {
                Log.Fatal("Main(): Failed to load app: " + ex.Message);
                return 1;
            }

            Log.Info("Main(): App loaded successfully");

            // Monitor.Wait releases AppStateLocker while sleeping and retakes it on wake; the loop
            // rechecks AppState, so any wake-up while the state is not Exit just waits again.
            lock (host.AppStateLocker)
            {
                while (host.AppState != AppState.Exit)
                {
                    Monitor.Wait(host.AppStateLocker);
                }
            }

            return 0;
        }

        private static void ParseCommandLine(string[] args, ref string sLibraryFilename, ref string ipAddressConnectorApp)
        {
            if (args.Length < 1 || args.Length > 3)
            {
                throw new ArgumentException("Expected one or two arguments, got " + args.Length);
            }
            
            sLibraryFilename = args[0];
            
            ipAddressConnectorApp = "127.0.0.1";
            if (args.Length >= 2)
            {
                // Support for old version that have logical device ID listed here
                if (args[1].Contains("."))
                {
                    ipAddressConnectorApp = args[1];
                }
                else
                {
                    Log.WarnFormat("Obsolete logical KNX device ID '{0}' detected. Please omit it.", args[1]);

                    // Take the address from the third argument, else parameter would be shifted by one
                    if (args.Length >= 3)
                        ipAddressConnectorApp = args[2];
                }
            }

            // Log parsed parameters
            if (ipAddressConnectorApp == "127.0.0.1")
                Log.Info("IpAddressConnectorApp not specified, set to 127.0.0.1");
        }
    }
}
