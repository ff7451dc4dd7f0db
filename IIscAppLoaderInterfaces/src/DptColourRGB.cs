using System;

namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// Class representing the DPT 232.600 (3 Byte: R, G, B)
	/// </summary>
    public class DptColourRGB : IIscKnxValue, IEquatable<DptColourRGB>
    {
        public DptColourRGB(byte red, byte green, byte blue)
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        public byte Red { get; set; }

        public byte Green { get; set; }

        public byte Blue { get; set; }

        public object GetKnxValue()
        {
            // Red goes to bits 16..23, green to bits 8..15 and blue to bits 0..7. Example: red
            // 0x12, green 0xAB, blue 0x34 gives 0x12AB34.
            return (uint)((Red << 16) | (Green << 8) | Blue);
        }

        public bool Equals(DptColourRGB other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return (uint)GetKnxValue() == (uint)other.GetKnxValue();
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
            return Equals((DptColourRGB)obj);
        }

        public override int GetHashCode()
        {
            // The encoded value fits in 24 bits, so it is its own hash.
            return (int)(uint)GetKnxValue();
        }

        public override string ToString()
        {
            return string.Format("Red: {0}, Green: {1}, Blue: {2}", Red, Green, Blue);
        }
    }
}
