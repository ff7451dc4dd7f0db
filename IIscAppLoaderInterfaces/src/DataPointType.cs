using System;

namespace IIscAppLoaderInterfaces
{
	/// <summary>
	/// Class representing a group address datapoint type (KNX DPT)
	/// </summary>
	public class DataPointType : IEquatable<DataPointType>
	{
        /// <summary>
        /// Main and Sub are settable and both feed into equality and the hash, so changing one
        /// while the instance is a dictionary key or set member makes it unfindable.
        /// </summary>
        public UInt16 Main { get; set; }
        public UInt16 Sub { get; set; }

        public DataPointType(ushort main, ushort sub)
        {
            Main = main;
            Sub = sub;
        }

        #region Implementation of IEquatable<DataPointType>

        ///  <summary>
        /// Determines whether the specified <see cref="IIscAppLoaderInterfaces.DataPointType"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="IIscAppLoaderInterfaces.DataPointType"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="IIscAppLoaderInterfaces.DataPointType"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(DataPointType other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            // Only Main and Sub are compared. Other reference checks are not needed because the
            // result depends only on these two values.
            return (Main == other.Main) && (Sub == other.Sub);
        }

        #endregion

        /// <summary>
        /// Returns a string that represents the current datapoint type.
        /// </summary>
        /// <returns>
        /// A string that represents the current datapoint type.
        /// </returns>
        public override string ToString ()
        {
            // Formats as "main.sub". Example: Main 3, Sub 7 gives "3.7". Neither part is
            // zero-padded.
            return string.Format ("{0}.{1}", Main, Sub);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object. </param><filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj))
            {
                return false;
            }
            // The "is" check also accepts subclasses, unlike the exact type checks in the Dpt
            // value classes.
            return obj is DataPointType && Equals((DataPointType)obj);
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
                // unchecked lets the multiplication wrap instead of throwing when overflow
                // checking is enabled. Example: Main 3, Sub 7 gives (3 * 397) ^ 7 = 1191 ^ 7 =
                // 1184.
                return (Main.GetHashCode() * 397) ^ Sub.GetHashCode();
            }
        }
    }
}
