using System;
using System.IO;
using System.Reflection;

namespace IscAppConnectorHost.InformationProvider
{
    /// <summary>Provides informations for configurations that live in the Userpartition. </summary>
    internal class UserPartitionInfoProvider
    {
        private const string DefaultConfigDevicePath = "/opt/userdata/iscAppConfig/1";
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly IConnection _connection;
        private readonly MsgIdManager _msgIdManager;

        public UserPartitionInfoProvider(MsgIdManager msgIdManager, IConnection connection)
        {
            _msgIdManager = msgIdManager;
            _connection = connection;
        }

        /// <summary>Get the absolute device path of the systems Config- Folder.</summary>
        /// <returns>Path to the UserPartition.</returns>
        public string GetConfigRootPath()
        {
            // Only an OS version string containing "Windows" switches to the development setting;
            // every other platform uses the fixed device path.
            var configRootPath = DefaultConfigDevicePath;
            if (Environment.OSVersion.ToString().Contains("Windows"))
            {
                // Set the path to the local configuration to test on Windows.
                configRootPath = Properties.Settings.Default.ConfigRootPathDevelopment;
            }

            // The folder is created on demand, so callers always get an existing directory.
            // CreateDirectory also creates missing parent folders.
            if (!Directory.Exists(configRootPath))
            {
                Directory.CreateDirectory(configRootPath);
            }
            return configRootPath;
        }
    }
}
