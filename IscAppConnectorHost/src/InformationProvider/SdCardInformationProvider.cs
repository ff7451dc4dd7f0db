/*
 * Reports whether an SD card is available and where it is mounted. On Unix-like systems the
 * presence check runs the mount command and looks for the mount point in its output, and the path
 * is a fixed mount point. Elsewhere both answers come from development application settings. The
 * presence property is not cached, so every read repeats the check and, on the device, starts a
 * new process.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace IscAppConnectorHost.InformationProvider
{
    internal class SdCardInformationProvider
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        public bool IsSdCardPresent { get { return CheckSdCard(); } }

        public string GetSdCardPath()
        {
            if (!Helper.IsRunningOnLinux())
            {
                return Properties.Settings.Default.ConfigSDCardPathDevelopment;
            }
            // Same mount point as in IsSdCardPresentOnDevice; the two constants must be kept
            // equal, or the reported path and the presence check disagree.
            const string SdCardMountpoint = "/opt/card";
            return SdCardMountpoint;
        }

        private bool CheckSdCard()
        {
            if (!Helper.IsRunningOnLinux())
            {
                return IsSdCardPresentOnWindows();
            }

            return IsSdCardPresentOnDevice();
        }

        /// <summary>
        /// A failure to read the setting is logged and treated as "no card" instead of propagating.
        /// </summary>
        private static bool IsSdCardPresentOnWindows()
        {
            try
            {
                return Properties.Settings.Default.ConfigSDCardPresentDevelopment;
            }
            catch (Exception ex)
            {
                Log.Error("No value, or a wrong value, is given to the variable ConfigSDCardPresentDevelopment in the " +
                    "IscAppConnectorHost.exe.config!" + ex.Message);
                return false;
            }
        }

        private static bool IsSdCardPresentOnDevice()
        {
            const string CmdMount = "mount";
            const string SdCardMountpoint = "/opt/card";

            try
            {
                // UseShellExecute must be false for standard output to be redirected; the using
                // declaration releases the process handle on every return path.
                using var p = new Process
                {
                    StartInfo = new ProcessStartInfo
                    {
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        WindowStyle = ProcessWindowStyle.Hidden,
                        FileName = CmdMount
                    }
                };
                var started = p.Start();
                if (!started)
                {
                    Log.Info("failed to start process to indicate the presence of the SD card");
                    return false;
                }
                // The output is read to the end before WaitForExit so a full pipe buffer cannot
                // block the child process while this thread waits for it to exit.
                var result = p.StandardOutput.ReadToEnd();
                p.WaitForExit();

                // A plain substring test, so any mount output containing "/opt/card", including a
                // longer path that starts with it, counts as present.
                if (result.Contains(SdCardMountpoint))
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Unlike the development branch, errors here are logged and rethrown to the
                // caller.
                Log.Error(string.Format("Could not indicate SD card state! {0}", ex));
                throw;
            }
        }
    }
}
