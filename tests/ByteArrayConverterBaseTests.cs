/*
 * Pins down two helpers of ByteArrayConverterBase: the byte order chosen by the flag of
 * GetByteArrayFromNumber, and DecodeAscii's zero-terminated ASCII decoding.
 */
using Xunit;

namespace NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Tests
{
    public class ByteArrayConverterBaseTests
    {
        [Fact]
        public void GetByteArrayFromNumberGivesTheRequestedOrder()
        {
            Assert.Equal(new byte[] { 1, 2 }, ByteArrayConverterBase.GetByteArrayFromNumber((ushort) 0x0102, false));
            // A true flag puts the least significant byte first, and false puts the most
            // significant byte first.
            Assert.Equal(new byte[] { 4, 3, 2, 1 }, ByteArrayConverterBase.GetByteArrayFromNumber(0x01020304u, true));
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, ByteArrayConverterBase.GetByteArrayFromNumber(0x01020304u, false));
            // With the flag left out, the ulong comes back least significant byte first, the same
            // order a true flag gives.
            Assert.Equal(new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }, ByteArrayConverterBase.GetByteArrayFromNumber(0x0102030405060708ul));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }, ByteArrayConverterBase.GetByteArrayFromNumber(0x0102030405060708ul, false));
        }

        [Fact]
        public void DecodeAsciiStopsAtTheFirstZeroByte()
        {
            // Bytes after the first zero are dropped even when printable, so the 0x43 never
            // appears. An empty array gives an empty string.
            Assert.Equal("AB", ByteArrayConverterBase.DecodeAscii(new byte[] { 0x41, 0x42, 0, 0x43 }));
            Assert.Equal("ABC", ByteArrayConverterBase.DecodeAscii(new byte[] { 0x41, 0x42, 0x43 }));
            Assert.Equal(string.Empty, ByteArrayConverterBase.DecodeAscii(new byte[0]));
        }
    }
}
