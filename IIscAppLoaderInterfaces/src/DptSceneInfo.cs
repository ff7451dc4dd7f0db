/*
 * Packs a flag B and a scene number into one KNX bus byte. Like DptSceneControl, it checks the
 * scene number in its setter and bases equality and hashing on the packed byte, but it puts the
 * flag one bit lower.
 */
using System;

namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// Class representing the DPT 18.001 (5 Bit: B, SceneNumber)
	/// </summary>
	/// <remarks>Learn = Store = B is 1. Active = Recall = B is 0</remarks>
    public class DptSceneInfo : IIscKnxValue, IEquatable<DptSceneInfo>
    {
        private byte _SceneNumber;

        public DptSceneInfo(bool b, byte sceneNumber)
        {
            // The constructor sends the number through the validating setter, so values above 63
            // throw before B is assigned.
            SceneNumber = sceneNumber;
            B = b;
        }

        public object GetKnxValue()
        {
            // B takes bit 6, just above the six scene bits, so no valid scene number overlaps it;
            // for example, B true with scene 10 gives 64 | 10 = 74.
            return (byte)(_SceneNumber | (B ? 1 << 6 : 0));
        }

        public byte SceneNumber
        {
            get { return _SceneNumber; }
            set { SetSceneNumber(value); }
        }

        private void SetSceneNumber(byte value)
        {
            if (value > 0x3F)
            {
                throw new ArgumentOutOfRangeException("value", "Only values between 0 ... 63 are allowed as scene number ");
            }
            _SceneNumber = value;
        }

        public bool B { get; set; }

        public bool Equals(DptSceneInfo other)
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
            return Equals((DptSceneInfo)obj);
        }

        public override int GetHashCode()
        {
            // The hash stays within 0 to 127 because bit 7 is never set.
            return (byte)GetKnxValue();
        }

        public override string ToString()
        {
            return string.Format("B: {0}, SceneNumber: {1}", B, SceneNumber);
        }
    }
}
