/*
 * Unit tests for the DPT value types and DataPointType, covering how each value encodes for the
 * bus, range checks in constructors and setters, and equality by content.
 */
using System;
using IIscAppLoaderInterfaces;
using Xunit;
using DayOfWeek = IIscAppLoaderInterfaces.DayOfWeek;

namespace Tests
{
    public class DptValueTests
    {
        [Fact]
        public void EachValueTypeEncodesItsBusValue()
        {
            // With the first flag set and the second clear the byte is 2, so the first flag sits
            // in bit 1 and the second in bit 0.
            Assert.Equal((byte) 2, new DptControl(true, false).GetKnxValue());
            // 0x0D is 8 + 5: the flag in bit 3 and the step in the low three bits, which is why 8
            // is rejected below.
            Assert.Equal((byte) 0x0D, new DptControlDimmingBlinds(true, 5).GetKnxValue());
            // 0x85 is 0x80 + 5 here and 0x4A is 0x40 + 10 below: the scene number takes the low
            // six bits, so 64 is out of range for both types.
            Assert.Equal((byte) 0x85, new DptSceneControl(true, 5).GetKnxValue());
            Assert.Equal((byte) 0x4A, new DptSceneInfo(true, 10).GetKnxValue());
            // Red lands in the top byte and blue in the bottom one.
            Assert.Equal(0x12AB34u, new DptColourRGB(0x12, 0xAB, 0x34).GetKnxValue());
            // Time of day encodes as zero-padded hours, minutes and seconds with the weekday
            // number last: Tuesday is 2, Sunday 7 and NoDay 0.
            Assert.Equal("07:05:09 2", new DptTimeOfDay(7, 5, 9, DayOfWeek.Tuesday).GetKnxValue());
            Assert.Equal("23:59:59 7", new DptTimeOfDay(23, 59, 59, DayOfWeek.Sunday).GetKnxValue());
            Assert.Equal("00:00:00 0", new DptTimeOfDay(0, 0, 0, DayOfWeek.NoDay).GetKnxValue());
        }

        [Fact]
        public void OutOfRangeFieldsAreRejected()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => new DptControlDimmingBlinds(false, 8));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DptSceneControl(false, 64));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DptSceneInfo(false, 64));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DptTimeOfDay(24, 0, 0, DayOfWeek.Monday));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DptTimeOfDay(0, 60, 0, DayOfWeek.Monday));
            Assert.Throws<ArgumentOutOfRangeException>(() => new DptTimeOfDay(0, 0, 60, DayOfWeek.Monday));

            // A setter rejects an out-of-range hour just as the constructor does, and the old
            // value stays.
            var time = new DptTimeOfDay(1, 2, 3, DayOfWeek.Monday);
            Assert.Throws<ArgumentOutOfRangeException>(() => time.Hour = 24);
            Assert.Equal(1, time.Hour);
        }

        [Fact]
        public void ValuesAreEqualByTheirContent()
        {
            AssertValueEquality(new DptControl(true, true), new DptControl(true, true), new DptControl(true, false));
            AssertValueEquality(new DptControlDimmingBlinds(true, 3), new DptControlDimmingBlinds(true, 3), new DptControlDimmingBlinds(false, 3));
            AssertValueEquality(new DptSceneControl(false, 7), new DptSceneControl(false, 7), new DptSceneControl(false, 8));
            AssertValueEquality(new DptSceneInfo(true, 7), new DptSceneInfo(true, 7), new DptSceneInfo(false, 7));
            AssertValueEquality(new DptColourRGB(1, 2, 3), new DptColourRGB(1, 2, 3), new DptColourRGB(3, 2, 1));
            AssertValueEquality(new DptTimeOfDay(1, 2, 3, DayOfWeek.Friday), new DptTimeOfDay(1, 2, 3, DayOfWeek.Friday),
                new DptTimeOfDay(1, 2, 3, DayOfWeek.Saturday));
            // Two types built from the same fields are still not equal.
            Assert.False(new DptSceneControl(true, 5).Equals(new DptSceneInfo(true, 5)));
        }

        [Fact]
        public void DataPointTypeReadsAsMainDotSubAndIsEqualByBoth()
        {
            Assert.Equal("3.7", new DataPointType(3, 7).ToString());
            Assert.Equal("9.1", new DataPointType(9, 1).ToString());
            AssertValueEquality(new DataPointType(9, 1), new DataPointType(9, 1), new DataPointType(9, 2));
            // Main and sub are not interchangeable: 9.1 and 1.9 differ.
            Assert.NotEqual(new DataPointType(9, 1), new DataPointType(1, 9));
        }

        /// <summary>
        /// An equal instance must also have the same hash; a different instance and null must both
        /// compare unequal.
        /// </summary>
        private static void AssertValueEquality(object value, object same, object other)
        {
            Assert.True(value.Equals(same));
            Assert.Equal(value.GetHashCode(), same.GetHashCode());
            Assert.False(value.Equals(other));
            Assert.False(value.Equals(null));
        }
    }
}
