/*
 * Stateless numeric helpers: degree and radian conversion, NaN and absolute-tolerance equality
 * tests, a signed fractional remainder, bit queries on 32-bit values, and fixed-width integer
 * serialization in either byte order. It also orders pairs and clamps values. The bit scans share
 * GetBit and the 32-bit width constant.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public static class NumericExtensions
    {
        /// <summary>
        /// sizeof(uint) is always 4 in C#, so this is 32 on every platform.
        /// </summary>
        const int PlatformWordSize = sizeof(uint) * 8;

        public static double ToRadians(this double angleInDegrees) =>
            (Math.PI / 180.0) * angleInDegrees;

        public static double ToDegrees(this double angleInRadians) =>
            (180.0 / Math.PI) * angleInRadians;

        public static bool IsNaN(this double value) =>
            double.IsNaN(value);

        /// <summary>
        /// The tolerance is absolute and the comparison strict, so values exactly epsilon apart
        /// count as unequal. With the default of about 2.2e-16, large numbers match only when
        /// practically identical, and any NaN argument gives false.
        /// </summary>
        public static bool IsEqualTo(this double val1, double val2, double epsilon = NumericConstants.UTILITYEPSILONCLONE)
        {
            return Math.Abs(val1 - val2) < epsilon;
        }

        /// <summary>
        /// C# % keeps the sign of d1, so (7, 2) gives 1/2 = 0.5 and (-7, 2) gives -0.5; a zero
        /// divisor throws before the division.
        /// </summary>
        public static double RemainderAsFraction(double d1, double d2)
        {
            if (d2 == 0.0) throw new ArithmeticException();

            return (d1 % d2) / d2;
        }

        /// <summary>
        /// Bit 0 is the least significant and the result is 0 or 1; C# masks a uint shift count to
        /// five bits, so bit 32 reads like bit 0.
        /// </summary>
        public static uint GetBit(uint buf, int bit)
        {
            return ((buf >> bit) & 1);
        }

        /// <summary>
        /// Clears every bit set in mask: MaskBits(0b1111, 0b0101) gives 0b1010.
        /// </summary>
        public static uint MaskBits(uint buf, uint mask)
        {
            return buf & ~mask;
        }

        public static bool AnyCommonBit(uint buf1, uint buf2)
        {
            return ((buf1 & buf2) != 0);
        }

        /// <summary>
        /// Scans downward from bit 31; 0x10 gives 4, and for 0 the loop runs out at -1.
        /// </summary>
        public static int HighestSetBit(uint buf)
        {
            var i = PlatformWordSize - 1;
            for (; i > -1; --i)
                if (GetBit(buf, i) == 1) break;
            return i;
        }

        /// <summary>
        /// Returns -1 for 0; 0b1100 gives 2.
        /// </summary>
        public static int LowestSetBit(uint buf)
        {
            var i = 0;
            for (; i < PlatformWordSize; ++i)
                if (GetBit(buf, i) == 1) break;
            if (i == PlatformWordSize) return -1;
            return i;
        }

        /// <summary>
        /// Only bits below maxBits are examined, so (0b1000, 3) gives -1.
        /// </summary>
        public static int LowestSetBit(uint buf, int maxBits)
        {
            var i = 0;
            for (; i < maxBits; ++i)
                if (GetBit(buf, i) == 1) break;
            if (i == maxBits) return -1;
            return i;
        }

        public static int NumSetBits(uint buf)
        {
            int rslt = 0;
            for (int i = PlatformWordSize - 1; i > -1; --i)
                rslt += (int)GetBit(buf, i);
            return rslt;
        }

        /// <summary>
        /// Writes four bytes from offset, which must leave room for them. Little-endian puts the
        /// low byte first, so 0x11223344 becomes 44 33 22 11, and big-endian gives 11 22 33 44.
        /// </summary>
        public static void WriteUint(uint num, byte[] buf, int offset, bool littleEndian = true)
        {
            if (littleEndian)
            {
                buf[offset] = (byte)(num & 0xff);
                buf[offset + 1] = (byte)((num >> 8) & 0xff);
                buf[offset + 2] = (byte)((num >> 16) & 0xff);
                buf[offset + 3] = (byte)((num >> 24) & 0xff);
            }
            else
            {
                buf[offset + 3] = (byte)(num & 0xff);
                buf[offset + 2] = (byte)((num >> 8) & 0xff);
                buf[offset + 1] = (byte)((num >> 16) & 0xff);
                buf[offset] = (byte)((num >> 24) & 0xff);
            }
        }
        /// <summary>
        /// Bytes are promoted to int before shifting, and the combined int is cast back to uint,
        /// which restores a top byte of 0x80 or above.
        /// </summary>
        public static uint ReadUint(byte[] buf, int offset, bool littleEndian = true)
        {
            if (littleEndian)
            {
                return (uint)(buf[offset]
                        | (buf[offset + 1] << 8)
                        | (buf[offset + 2] << 16)
                        | (buf[offset + 3] << 24));
            }
            return (uint)(buf[offset + 3]
                    | (buf[offset + 2] << 8)
                    | (buf[offset + 1] << 16)
                    | (buf[offset] << 24));
        }
        public static void WriteUlong(ulong num, byte[] buf, int offset, bool littleEndian = true)
        {
            if (littleEndian)
            {
                buf[offset] = (byte)(num & 0xff);
                buf[offset + 1] = (byte)((num >> 8) & 0xff);
                buf[offset + 2] = (byte)((num >> 16) & 0xff);
                buf[offset + 3] = (byte)((num >> 24) & 0xff);
                buf[offset + 4] = (byte)((num >> 32) & 0xff);
                buf[offset + 5] = (byte)((num >> 40) & 0xff);
                buf[offset + 6] = (byte)((num >> 48) & 0xff);
                buf[offset + 7] = (byte)((num >> 56) & 0xff);
            }
            else
            {
                buf[offset + 7] = (byte)(num & 0xff);
                buf[offset + 6] = (byte)((num >> 8) & 0xff);
                buf[offset + 5] = (byte)((num >> 16) & 0xff);
                buf[offset + 4] = (byte)((num >> 24) & 0xff);
                buf[offset + 3] = (byte)((num >> 32) & 0xff);
                buf[offset + 2] = (byte)((num >> 40) & 0xff);
                buf[offset + 1] = (byte)((num >> 48) & 0xff);
                buf[offset] = (byte)((num >> 56) & 0xff);
            }
        }
        /// <summary>
        /// Each byte is widened to ulong before shifting, because a shift of an int masks its count
        /// to five bits and would fold shifts of 32 or more onto the low bytes.
        /// </summary>
        public static ulong ReadUlong(byte[] buf, int offset, bool littleEndian = true)
        {
            if (littleEndian)
            {
                return buf[offset]
                    | ((ulong)buf[offset + 1] << 8)
                    | ((ulong)buf[offset + 2] << 16)
                    | ((ulong)buf[offset + 3] << 24)
                    | ((ulong)buf[offset + 4] << 32)
                    | ((ulong)buf[offset + 5] << 40)
                    | ((ulong)buf[offset + 6] << 48)
                    | ((ulong)buf[offset + 7] << 56);
            }
            return buf[offset + 7]
                    | ((ulong)buf[offset + 6] << 8)
                    | ((ulong)buf[offset + 5] << 16)
                    | ((ulong)buf[offset + 4] << 24)
                    | ((ulong)buf[offset + 3] << 32)
                    | ((ulong)buf[offset + 2] << 40)
                    | ((ulong)buf[offset + 1] << 48)
                    | ((ulong)buf[offset] << 56);
        }

        /// <summary>
        /// The smaller value comes first; equal values keep their given order.
        /// </summary>
        public static Tuple<int, int> GetOrderedTupleForPair(int n1, int n2)
        {
            if (n1 > n2)
                return new Tuple<int, int>(n2, n1);
            return new Tuple<int, int>(n1, n2);
        }

        /// <summary>
        /// Reversed bounds are swapped by recursion: Clip(5, 10, 0) becomes Clip(5, 0, 10) and
        /// returns 5, while Clip(15, 0, 10) returns 10.
        /// </summary>
        public static T Clip<T>(this T num, T lower_inclusive, T upper_inclusive)
        {
            if (Comparer<T>.Default.Compare(lower_inclusive, upper_inclusive) > 0)
                return Clip(num, upper_inclusive, lower_inclusive);
            if (Comparer<T>.Default.Compare(num, upper_inclusive) > 0)
                return upper_inclusive;
            if (Comparer<T>.Default.Compare(num, lower_inclusive) < 0)
                return lower_inclusive;
            return num;
        }
    }
}
