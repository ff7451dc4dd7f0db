/*
 * Pairs a bound value with its display text for ValueToStringConverter.
 */
namespace ralneDor
{
    public class ValueStringPair
    {
        public object Value { get; set; }

        public string Text { get; set; }
    }
}
