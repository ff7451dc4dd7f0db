/*
 * Maps .NET types to the type names used for request parameters and tells whether the process runs
 * on a Unix-like platform. The other classes call these static methods to tag message parameters
 * and to choose between device paths and development settings.
 */
using System;
using System.Reflection;

namespace IscAppConnectorHost
{
    internal class Helper
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Matches on the short type Name only, so the namespace plays no part. Int16 and Int32
        /// both become "Long". An unlisted name is logged and raises InvalidCastException. For
        /// example, typeof(uint) has Name "UInt32" and maps to "DWord", which is the tag every CO
        /// id parameter gets.
        /// </summary>
        public static string SystemType2TypeName(Type type)
        {
            switch (type.Name)
            {
                case "String": return "String";
                case "Int16":
                case "Int32": return "Long";
                case "UInt32":
                case "DptColourRGB": return "DWord";
                case "UInt16": return "Word";
                case "Single":
                case "Float":
                case "Double": return "Float";
                case "Boolean": return "Boolean";
                case "SByte":
                case "Byte":
                case "DptControl":
                case "DptControlDimmingBlinds":
                case "DptSceneControl":
                case "DptSceneInfo":
                    return "Byte";
                case "DateTime":
                case "DptDateTime":
                    return "DateTime";
                case "DptTimeOfDay":
                    return "TimeOfDay";
                default:
                    Log.ErrorFormat("{0} is not assignable to a known type", type.Name);
                    throw new InvalidCastException(string.Format("Cannot convert type {0}", type));
            }
        }

        /// <summary>
        /// Returns true for Unix, MacOSX and the raw platform value 128, so macOS also counts as
        /// Linux here; every "on device" branch in the providers depends on this test.
        /// </summary>
        public static bool IsRunningOnLinux()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Unix:
                case PlatformID.MacOSX:
                case (PlatformID) 128:
                    return true;
                default:
                    return false;
            }
        }
    }
}
