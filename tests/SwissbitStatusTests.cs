/*
 * Checks that SwissbitStatus decodes every field of a 512-byte status block and rejects any other
 * length. BuildBlock writes a recognisable value at each field offset, and the device tests reuse
 * it together with Serial.
 */
using System;
using System.Linq;
using System.Text;
using NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Status;
using Xunit;

namespace NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Tests
{
    public class SwissbitStatusTests
    {
        /// <summary>
        /// A status block with distinct values at the fields' offsets.
        /// </summary>
        internal static byte[] BuildBlock()
        {
            var block = new byte[512];
            Encoding.ASCII.GetBytes("TEST").CopyTo(block, 4);
            // 0x05 has bits 0 and 2 set, and the test expects the four TseSecurity flags as true,
            // false, true, false.
            block[28] = 0x05;
            block[29] = 2;
            block[32] = 0x06;
            // Counters are read most significant byte first. 0, 0, 1, 2 gives 1 × 256 + 2 = 258,
            // and 0, 1, 0, 0 at offset 44 gives 65536.
            new byte[] { 0, 0, 1, 2 }.CopyTo(block, 40);
            new byte[] { 0, 1, 0, 0 }.CopyTo(block, 44);
            // 0x015180 is 86400, which is one day in seconds, so the expected expiration is
            // midnight UTC on the day after the Unix epoch.
            new byte[] { 0, 0, 0, 0, 0, 1, 0x51, 0x80 }.CopyTo(block, 64);
            // Each four-byte group gives a three-part version: 0, 1, 2, 3 gives 1.2.3, and 0, 2,
            // 0, 5 gives 2.0.5.
            new byte[] { 0, 1, 2, 3, 0, 2, 0, 5 }.CopyTo(block, 80);
            Encoding.ASCII.GetBytes("uSD").CopyTo(block, 88);
            // The two bytes after the leading 2, 0 are expected back as the lowercase hex string
            // ab01.
            new byte[] { 2, 0, 0xAB, 0x01 }.CopyTo(block, 106);
            Encoding.ASCII.GetBytes("KEYREF01").CopyTo(block, 212);
            // Bytes 0 to 31 at offset 256 form the serial, which is expected as the 64-character
            // lowercase hex text in Serial.
            Enumerable.Range(0, 32).Select(i => (byte) i).ToArray().CopyTo(block, 256);
            Encoding.ASCII.GetBytes("Stand-in module").CopyTo(block, 288);
            return block;
        }

        internal const string Serial = "000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f";

        [Fact]
        public void DecodesEachFieldOfTheBlock()
        {
            ISwissbitStatus status = new SwissbitStatus(BuildBlock());

            Assert.Equal("TEST", status.FirmwareType);
            Assert.Equal(258u, status.StartedTransactions);
            Assert.Equal(65536u, status.MaxStartedTransactions);
            Assert.True(status.TseSecurityValidTimeSet);
            Assert.False(status.TseSecuritySelfTestPassed);
            Assert.True(status.TseSecurityCtssInterfaceActive);
            Assert.False(status.TseTsecurityExportAllowedIfCspTestFails);
            Assert.False(status.InitialPukChanged);
            Assert.True(status.InitialAdminPinChanged);
            Assert.True(status.InitialTimeAdminPinChanged);
            Assert.True(status.DataImportInitialized);
            Assert.Equal(TseInitializationState.Decommissioned, status.TseInitializationState);
            Assert.Equal(new Version(1, 2, 3), status.TseHardwareVersion);
            Assert.Equal(new Version(2, 0, 5), status.TseSoftwareVersion);
            Assert.Equal(new DateTimeOffset(1970, 1, 2, 0, 0, 0, TimeSpan.Zero), status.CertificateExpirationDateTimeOffset);
            Assert.Equal(Serial, status.TseSerial);
            Assert.Equal("Stand-in module", status.TseDescription);
            Assert.Equal("uSD", status.TseFormFactor);
            Assert.Equal("KEYREF01", status.CspKeyReference);
            Assert.Equal("ab01", status.TsePublicKeyString);
            Assert.Equal($"{Serial}: Decommissioned (uSD)", status.ToString());
        }

        [Fact]
        public void RefusesABlockThatIsNot512BytesLong()
        {
            Assert.Throws<ArgumentException>(() => new SwissbitStatus(new byte[511]));
        }
    }
}
