/*
 * Finds the serial interface: on Unix-like systems by looking for ttyUSB device files under /dev,
 * elsewhere from a development setting. Presence and name are computed separately on each call, so
 * a device appearing or vanishing between the two calls can make them disagree.
 */
using System.IO;
using System.Linq;
using System.Reflection;

namespace IscAppConnectorHost.InformationProvider
{
    internal class SerialInterfaceInfoProvider
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public bool IsSerialPortPresent { get { return SerialPortPresent(); } }

        public string GetSerialPortName()
        {
            if (!Helper.IsRunningOnLinux())
            {
                return Properties.Settings.Default.SerialInterfaceDevelopment;
            }
            return GetDeviceSerialPortName();
        }

        /// <summary>
        /// Probes /dev/ttyUSB0 through /dev/ttyUSB50 inclusive, 51 names, and returns the
        /// lowest-numbered one that exists, or an empty string if none does.
        /// </summary>
        private string GetDeviceSerialPortName()
        {
            const int firstDeviceIndex = 0;
            const int lastDeviceIndex = 50;

            for (var index = firstDeviceIndex; index <= lastDeviceIndex; index++)
            {
                var serialDeviceName = string.Format("/dev/ttyUSB{0}", index);
                if (File.Exists(serialDeviceName))
                {
                    Log.Info(string.Format("Serial device name: {0}", serialDeviceName));
                    return serialDeviceName;
                }
            }

            Log.Info("No /dev/ttyUSB is found");
            return string.Empty;
        }

        private bool SerialPortPresent()
        {
            if (!Helper.IsRunningOnLinux())
            {
                // In development, "present" just means the configured port name is non-empty.
                return !string.IsNullOrEmpty(Properties.Settings.Default.SerialInterfaceDevelopment);
            }
            return IsSerialPortPresentOnDevice();
        }

        private static bool IsSerialPortPresentOnDevice()
        {
            // Matches any file named ttyUSB* in /dev or its subdirectories, which is a wider set
            // than the 51 names GetDeviceSerialPortName probes.
            return Directory.Exists("/dev") && Directory.GetFiles("/dev", "ttyUSB*", SearchOption.AllDirectories).Any();
        }
    }
}
