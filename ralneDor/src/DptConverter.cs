/*
 * Converts a datapoint-type string such as "9.001" into the matching entry of
 * vellaTorKNXConfig.adapterconfig.Dpts, for one-way WPF bindings. Convert has GetTypeFromDptString
 * split the string into a main and a sub number, then searches the shared list for an entry with
 * both numbers.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Xml;

namespace ralneDor
{
    public class DptConverter : IValueConverter
    {

        /// <summary>
        /// returns the DatapointType of the coDpt
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                // Binding.DoNothing leaves the bound target at its current value rather than
                // clearing it.
                return Binding.DoNothing;
            }
            // A value that is not a string throws InvalidCastException in the cast inside
            // GetTypeFromDptString.
            uint mainType = GetTypeFromDptString(value, out uint subType);
            var ret = vellaTorKNXConfig.adapterconfig.Dpts.FirstOrDefault(dpt => dpt.Main == mainType && dpt.Sub == subType);
            // An unknown subtype falls back to the main type's sub 0 entry. When nothing matches,
            // null is returned.
            if (ret == null && subType > 0)
            {
                ret = vellaTorKNXConfig.adapterconfig.Dpts.FirstOrDefault(dpt => dpt.Main == mainType && dpt.Sub == 0);
            }
            return ret;
        }


        public static uint GetTypeFromDptString(object value, out uint subType)
        {
            // Null or empty input gives main 0 and sub 0, which only match an entry numbered 0.0.
            if (value == null || string.IsNullOrEmpty((string)value))
            {
                subType = 0;
                return 0;
            }
            string dptString = (string)value;
            var splitted = dptString.Split('.');
            // XmlConvert.ToUInt32 accepts leading zeros and throws FormatException on non-digit
            // text, so "9.001" gives main 9 and sub 1.
            var mainType = XmlConvert.ToUInt32(splitted[0]);
            subType = 0;
            // A missing, blank or "*"-starting sub part, as in "9" or "9.*", keeps subType 0.
            if (splitted.Length > 1 && !String.IsNullOrWhiteSpace(splitted[1]) && !splitted[1].StartsWith("*"))
            {
                subType = XmlConvert.ToUInt32(splitted[1]);
            }
            return mainType;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported.
            throw new NotSupportedException();
        }

    }

}
