/*
 * Packs two flags, a control bit and a value bit, into one KNX bus byte. Equality, hashing and
 * GetKnxValue all use that same byte, so equal objects always hash alike.
 */
using System;

namespace IIscAppLoaderInterfaces
{
    public class DptControl : IIscKnxValue, IEquatable<DptControl>
    {
        public DptControl(bool c, bool v)
        {
            ControlBit = c;
            ValueBit = v;
        }

        public bool ControlBit { get; set; }

        public bool ValueBit { get; set; }

        public object GetKnxValue()
        {
            // Control goes to bit 1 and value to bit 0, so the result is 0 to 3; for example,
            // control true and value false gives 2.
            int v = ControlBit ? 1 << 1 : 0;
            v |= ValueBit ? 1 : 0;
            return (byte) v;
        }


        public bool Equals(DptControl other)
        {
            if(ReferenceEquals(null, other))
            {
                return false;
            }
            if(ReferenceEquals(this, other))
            {
                return true;
            }
            return (byte) GetKnxValue() == (byte)other.GetKnxValue();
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
            // The types must match exactly, so an instance of a derived class never equals a plain
            // DptControl here.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((DptControl) obj);
        }

        public override int GetHashCode()
        {
            return ((byte)GetKnxValue() * 397) ^ (byte)GetKnxValue();
        }

        public override string ToString()
        {
            return string.Format("ControlBit: {0}, ValueBit: {1}", ControlBit, ValueBit);
        }
    }
}
