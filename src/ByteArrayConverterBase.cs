/*
 * Reads fixed-position numbers and text out of a byte buffer held for derived classes, and turns
 * numbers into bytes in a chosen byte order. Each numeric read copies the needed bytes with LINQ,
 * reverses them when the requested order differs from the machine's, and passes them to
 * BitConverter. Text is decoded as ASCII up to the first zero byte or the end of the slice. The
 * range checks in the numeric readers are written for a 512-byte buffer.
 */
using System;
using System.Linq;
using System.Text;

namespace NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit
{
    public abstract class ByteArrayConverterBase
    {
        /// <summary>
        /// Set only by the constructor, which rejects null, so derived properties can read it
        /// without a null check.
        /// </summary>
        protected byte[] ByteArray;

        public ByteArrayConverterBase(byte[] byteArray)
        {
            ByteArray = byteArray ?? throw new ArgumentNullException(nameof(byteArray));
        }

        /// <summary>
        /// Example: 0x0102 with isLittleEndian false on a little-endian machine gives 02 01 00 00
        /// 00 00 00 00 from GetBytes, reversed to 00 00 00 00 00 00 01 02. Only this ulong overload
        /// defaults to little-endian.
        /// </summary>
        public static byte[] GetByteArrayFromNumber(ulong value, bool isLittleEndian = true)
        {
            var bytes = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian != isLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return bytes;
        }

        /// <summary>
        /// Same steps as the ulong overload, giving 4 bytes.
        /// </summary>
        public static byte[] GetByteArrayFromNumber(uint value, bool isLittleEndian)
        {
            var bytes = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian != isLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return bytes;
        }

        /// <summary>
        /// Same steps again, giving 2 bytes.
        /// </summary>
        public static byte[] GetByteArrayFromNumber(ushort value, bool isLittleEndian)
        {
            var bytes = BitConverter.GetBytes(value);

            if (BitConverter.IsLittleEndian != isLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return bytes;
        }

        public static string DecodeAscii(byte[] buffer)
        {
            if (buffer == null)
            {
                throw new ArgumentNullException(nameof(buffer));
            }

            // Text stops at the first zero byte. With no zero byte the whole buffer is decoded.
            // Example: 41 42 00 43 yields "AB".
            var nullTerminatorIndex = Array.IndexOf(buffer, (byte) 0, 0);
            if (nullTerminatorIndex < 0)
            {
                nullTerminatorIndex = buffer.Length;
            }

            return Encoding.ASCII.GetString(buffer, 0, nullTerminatorIndex);
        }

        protected ulong GetLongFromByteArray(int offset, bool isLittleEndian = true)
        {
            // The limit is the fixed number 512, not ByteArray.Length.
            if (offset > 512 || offset + 8 > 512)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset or Offset + 8 must not exceed 512.");
            }

            // If the buffer ends before offset + 8, Take returns fewer bytes and
            // BitConverter.ToUInt64 throws ArgumentException.
            var bytes = ByteArray.Skip(offset).Take(8).ToArray();

            if (BitConverter.IsLittleEndian != isLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return BitConverter.ToUInt64(bytes, 0);
        }

        protected uint GetIntFromByteArray(int offset, bool isLittleEndian = true)
        {
            if (offset > 512 || offset + 4 > 512)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset or Offset + 4 must not exceed 512.");
            }

            var bytes = ByteArray.Skip(offset).Take(4).ToArray();

            if (BitConverter.IsLittleEndian != isLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return BitConverter.ToUInt32(bytes, 0);
        }

        protected ushort GetShortFromByteArray(int offset, bool isLittleEndian = true)
        {
            if (offset > 512 || offset + 2 > 512)
            {
                throw new ArgumentOutOfRangeException(nameof(offset), "Offset or Offset + 2 must not exceed 512.");
            }

            var bytes = ByteArray.Skip(offset).Take(2).ToArray();

            if (BitConverter.IsLittleEndian != isLittleEndian)
            {
                bytes = bytes.Reverse().ToArray();
            }

            return BitConverter.ToUInt16(bytes, 0);
        }

        /// <summary>
        /// Returns the bytes before the first zero. An empty input is returned as the same
        /// instance, while other inputs yield a new array.
        /// </summary>
        protected byte[] GetBytesUntilZero(byte[] byteArray)
        {
            if (byteArray == null)
            {
                throw new ArgumentNullException(nameof(byteArray));
            }

            if (byteArray.Length == 0)
            {
                return byteArray;
            }

            var nullTerminatorIndex = Array.IndexOf(byteArray, (byte) 0, 0);

            if (nullTerminatorIndex < 0)
            {
                nullTerminatorIndex = byteArray.Length;
            }

            return byteArray.Take(nullTerminatorIndex).ToArray();
        }

        /// <summary>
        /// An offset equal to ByteArray.Length gives an empty slice and so an empty string. A size
        /// that runs past the end is shortened by Take.
        /// </summary>
        protected string DecodeAscii(int offset, int size)
        {
            if (offset < 0 || offset > ByteArray.Length)
            {
                throw new ArgumentOutOfRangeException(nameof(offset));
            }

            return DecodeAscii(ByteArray.Skip(offset).Take(size).ToArray());
        }
    }
}
