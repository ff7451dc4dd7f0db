/*
 * Translates between raw values and display texts using a list of ValueStringPair entries, for
 * two-way WPF bindings. Convert looks an entry up by Value and returns its Text. ConvertBack looks
 * an entry up by Text and returns its Value. Both take the first match and return null when none
 * is found.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ralneDor
{
    /// <summary>
    /// ValueConverter
    /// </summary>
    /// <see cref="http://www.codeproject.com/Articles/30038/WPF-Tutorial-Binding-Converter-and-ConverterPara"/>
    public class ValueToStringConverter : IValueConverter
    {
        /// <summary>
        /// ValuesToStrings
        /// </summary>
        public ObservableCollection<ValueStringPair> ValuesToStrings
        {
            get
            {
                // Returns the live collection, so entries added through it take effect on the next
                // conversion.
                return _valuesToStrings;
            }
        }
        /// <summary>
        /// ValueStringPair
        /// </summary>
        private readonly ObservableCollection<ValueStringPair> _valuesToStrings = new ObservableCollection<ValueStringPair>();

        /// <summary>
        /// Constructor
        /// </summary>
        public ValueToStringConverter()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="valuesToStrings"></param>
        public ValueToStringConverter(ObservableCollection<ValueStringPair> valuesToStrings)
        {
            // Keeps the caller's collection itself, so later changes to it are seen here.
            _valuesToStrings = valuesToStrings;
        }

        /// <summary>
        /// Converter
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType,
                              object parameter, CultureInfo culture)
        {
            // Equals is called on each entry's Value, so every Value must be non-null; types must
            // match exactly, so a boxed int 1 does not equal a long 1.
            var valueStringPair = _valuesToStrings.FirstOrDefault(d => d.Value.Equals(value));
            if (valueStringPair != null)
            {
                // With duplicate Values, the earliest pair's text wins.
                return valueStringPair.Text;
            }
            // No match gives null rather than Binding.DoNothing, so the target is set to null.
            return null;
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType,
                                  object parameter, CultureInfo culture)
        {
            // string.Equals compares ordinally and case-sensitively, so "On" does not match "on";
            // every Text must be non-null.
            var valueStringPair = _valuesToStrings.FirstOrDefault(d => d.Text.Equals(value));
            if (valueStringPair != null)
            {
                return valueStringPair.Value;
            }
            // An unknown text writes null back to the source property.
            return null;
        }
    }
}
