/*
 * Holds a flag C and a three-bit step code and packs them into one KNX bus byte. The step code
 * setter enforces the range, and equality and hashing both work from the packed byte that
 * GetKnxValue returns.
 */
using System;

namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// Class representing the DPT_Control_Dimming / 3.007
	/// </summary>
    public class DptControlDimmingBlinds : IIscKnxValue, IEquatable<DptControlDimmingBlinds>
    {
        private byte _stepCode;

        public bool C { get; set; }

        public byte StepCode
        {
            get
            {
                return _stepCode;
            }

            set
            {
                // Step codes above 7 are rejected because the code must fit the low three bits
                // without reaching the C bit; the constructor goes through this setter, so it
                // throws too.
                if(value > 7)
                {
                    throw new ArgumentOutOfRangeException("Only values between 0...7 are allowed as stepcode");
                }
                _stepCode = value;
            }
        }

        public DptControlDimmingBlinds(bool c, byte stepCode)
        {
            C = c;
            StepCode = stepCode;
        }

        public object GetKnxValue()
        {
           // C sits in bit 3, above the step code in bits 0 to 2; for example, C true with step
           // code 5 gives 8 | 5 = 13.
           return (byte)((C ? 1 << 3 : 0) | _stepCode);
        }

        public bool Equals(DptControlDimmingBlinds other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return (byte)GetKnxValue() == (byte)other.GetKnxValue();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DptControlDimmingBlinds)obj);
        }

        public override int GetHashCode()
        {
            // The hash comes only from the packed byte, so instances that compare equal always
            // share a hash.
            return ((byte)GetKnxValue() * 397) ^ (byte)GetKnxValue();
        }

        public override string ToString()
        {
            return string.Format("C: {0}, StepCode: {1}", C, StepCode);
        }
    }
}
