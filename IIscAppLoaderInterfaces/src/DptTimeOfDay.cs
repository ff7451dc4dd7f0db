using System;

namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// Class representing DPT 10.X
	/// </summary>
    public class DptTimeOfDay : IIscKnxValue, IEquatable<DptTimeOfDay>
    {
        private byte _hour;
        private byte _minute;
        private byte _second;

        public byte Hour
        {
            get
            {
                return _hour;
            }
            set
            {
                // Hours are limited to 0..23. Minutes and seconds below are limited to 0..59 in
                // the same way. Each setter throws and leaves the old value unchanged.
                if (value > 23)
                {
                    throw new ArgumentOutOfRangeException("value", string.Format("Unsupported hour {0} (expected {1}-{2})", value,
                                                                                 0, 23));
                }
                _hour = value;
            }
        }

        public byte Minute
        {
            get
            {
                return _minute;
            }
            set
            {
                if (value > 59)
                {
                    throw new ArgumentOutOfRangeException("value", string.Format("Unsupported minute {0} (expected {1}-{2})", value,
                                                                                 0, 59));
                }
                _minute = value;
            }
        }

        public byte Second
        {
            get
            {
                return _second;
            }
            set
            {
                if (value > 59)
                {
                    throw new ArgumentOutOfRangeException("value", string.Format("Unsupported second {0} (expected {1}-{2})", value,
                                                                                 0, 59));
                }
                _second = value;
            }
        }

        /// <summary>
        /// Weekday is not range-checked, so any DayOfWeek value is accepted, including values cast
        /// from out-of-range integers.
        /// </summary>
        public DayOfWeek Weekday { get; set; }

        public DptTimeOfDay(byte hour, byte minute, byte second, DayOfWeek weekday)
        {
            // Assignment goes through the validating setters, so construction throws on the first
            // out-of-range field, in the order hour, minute, second.
            Hour = hour;
            Minute = minute;
            Second = second;
            Weekday = weekday;
        }

        public override string ToString()
        {
            return string.Format("Hour: {0}, Minute: {1}, Second: {2}, Weekday: {3}",
                                  Hour,
                                  Minute,
                                  Second,
                                  Weekday);
        }

        #region Implementation of IEquatable<DptTimeOfDay>

        public bool Equals(DptTimeOfDay other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Only an exact DptTimeOfDay matches. A subclass instance never compares equal, even
            // with identical fields.
            if(other.GetType() == typeof(DptTimeOfDay))
            {
                var comparable = (DptTimeOfDay)other;
                return _hour == comparable._hour &&
                       _minute == comparable._minute &&
                       _second == comparable._second && 
                       Weekday == comparable.Weekday;        
            }
            else
            {
                return false;
            }
        }

        #endregion

		#region Implementation of IIscKnxValue

        public object GetKnxValue()
        {
            // Unlike the other Dpt value types, the bus value here is a string, not a byte.
            // Example: 7:05:09 on Tuesday gives "07:05:09 2". The weekday is the KNX day number,
            // where Monday is 1, Sunday is 7 and 0 is no day.
            return string.Format("{0:D2}:{1:D2}:{2:D2} {3}", Hour, Minute, Second, (int) Weekday);
        }

        #endregion

        #region Overrides of Object

		/// <summary>
		/// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
		/// </summary>
		/// <returns>
		/// true if the specified object  is equal to the current object; otherwise, false.
		/// </returns>
		/// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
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
            // The exact runtime type must match, which keeps this consistent with the typed
            // Equals.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((DptTimeOfDay) obj);
		}

		/// <summary>
		/// Serves as a hash function for a particular type. 
		/// </summary>
		/// <returns>
		/// A hash code for the current <see cref="T:System.Object"/>.
		/// </returns>
		/// <filterpriority>2</filterpriority>
		public override int GetHashCode()
		{
            unchecked
            {
                // All four fields are folded in, so instances equal under Equals always get the
                // same hash. unchecked allows the multiplication to wrap.
                int hashCode = _hour.GetHashCode();
                hashCode = (hashCode * 397) ^ _minute.GetHashCode();
                hashCode = (hashCode * 397) ^ _second.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)Weekday;
                return hashCode;
            }
		}

		#endregion
    }
}
