/*
 * Packs a store-or-recall flag C and a scene number into one KNX bus byte. The scene number setter
 * checks the range, and equality and hashing use the packed byte, so two instances are equal
 * exactly when C and SceneNumber both match.
 */
using System;

namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// Class representing the DPT 18.001 (5 Bit: C, SceneNumber)
	/// </summary>
	/// <remarks>Learn = Store = C is 1. Activate = Recall = C is 0</remarks>
    public class DptSceneControl : IIscKnxValue, IEquatable<DptSceneControl>
    {
        private bool _C;
        private byte _SceneNumber;

        public DptSceneControl(bool c, byte sceneNumber)
        {
            // SceneNumber is assigned first and through its validating setter, so an out-of-range
            // number throws before C is set.
            SceneNumber = sceneNumber;
            C = c;
        }

        public bool C
        {
            get { return _C; }
            set { _C = value; }
        }

        public byte SceneNumber
        {
            get { return _SceneNumber; }
            set { SetSceneNumber(value); }
        }

        private void SetSceneNumber(byte value)
        {
            // 0x3F is 63, the largest number that fits in bits 0 to 5 below the flag.
            if(value > 0x3F)
            {
                throw new ArgumentOutOfRangeException("value", "Only values between 0 ... 63 are allowed as scene number ");
            }
            _SceneNumber = value;
        }

        public object GetKnxValue()
        {
            // C takes bit 7 and bit 6 stays clear; for example, C true with scene 5 gives 128 | 5
            // = 133.
            return (byte)(_SceneNumber | (_C ? 1 << 7 : 0));
        }

        public bool Equals(DptSceneControl other)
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
            return Equals((DptSceneControl)obj);
        }

        public override int GetHashCode()
        {
            // The packed byte serves directly as the hash, so the hash is at most 128 | 63 = 191.
            return (byte)GetKnxValue();
        }

        public override string ToString()
        {
            return string.Format("C: {0}, SceneNumber: {1}", C, SceneNumber);
        }
    }
}
