/*
 * Presents a 512-byte status block as named properties. Each property reads its fixed offset again
 * on every access, and nothing is cached. Most counters and sizes are read big-endian, but
 * FirmwareId and TsePublicKeyLength are read little-endian. Bit flags come from bytes 28 and 32.
 * Some properties build on others: the expiration time converts the raw seconds value, and the
 * public key is cut to the capped length.
 */
using System;
using System.Linq;

namespace NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Status
{
    public class SwissbitStatus : ByteArrayConverterBase, ISwissbitStatus
    {
        /// <summary>
        /// The base constructor runs first, so a null array throws ArgumentNullException before
        /// this length check.
        /// </summary>
        public SwissbitStatus(byte[] statusBytes) : base(statusBytes)
        {
            if (statusBytes.Length != 512)
            {
                throw new ArgumentException("Command response must be of 512 bytes.");
            }
        }

        /// <summary>
        /// FirmwareType and FirmwareId read the same bytes 4 to 7, once as ASCII text and once as a
        /// little-endian number.
        /// </summary>
        public string FirmwareType => DecodeAscii(4, 4);

        public uint FirmwareId => GetIntFromByteArray(4);

        public uint TseCapacity => GetIntFromByteArray(20, false);

        public uint TseCurrentSize => GetIntFromByteArray(24, false);

        /// <summary>
        /// Bits 0 to 3 of this byte feed the four flags below, one bit each.
        /// </summary>
        public byte TseSecurity => ByteArray.Skip(28).First();

        public bool TseSecurityValidTimeSet => (TseSecurity & 0x01) == 0x01;

        public bool TseSecuritySelfTestPassed => (TseSecurity & 0x02) == 0x02;

        public bool TseSecurityCtssInterfaceActive => (TseSecurity & 0x04) == 0x04;

        public bool TseTsecurityExportAllowedIfCspTestFails => (TseSecurity & 0x08) == 0x08;

        /// <summary>
        /// The raw byte is cast directly, so a value the enum does not name still comes through,
        /// and ToString then prints it as a number.
        /// </summary>
        public TseInitializationState TseInitializationState => (TseInitializationState) ByteArray.Skip(29).First();

        /// <summary>
        /// Only a zero at byte 30 counts as initialized.
        /// </summary>
        public bool DataImportInitialized => ByteArray.Skip(30).First() == 0;

        /// <summary>
        /// Bits 0, 1 and 2 of byte 32 report the PUK, admin PIN and time-admin PIN changes in turn.
        /// </summary>
        public bool InitialPukChanged => (ByteArray.Skip(32).First() & 0x00000001) == 0x00000001;

        public bool InitialAdminPinChanged => (ByteArray.Skip(32).First() & 0x00000002) == 0x00000002;

        public bool InitialTimeAdminPinChanged => (ByteArray.Skip(32).First() & 0x00000004) == 0x00000004;

        public uint TimeUntilNextSelftest => GetIntFromByteArray(36, false);

        public uint StartedTransactions => GetIntFromByteArray(40, false);

        public uint MaxStartedTransactions => GetIntFromByteArray(44, false);

        public uint CreatedSignatures => GetIntFromByteArray(48, false);

        public uint MaxSignatures => GetIntFromByteArray(52, false);

        public uint RegisteredClients => GetIntFromByteArray(56, false);

        public uint MaxRegisteredClients => GetIntFromByteArray(60, false);

        public ulong CertificateExpirationDate => GetLongFromByteArray(64, false);

        /// <summary>
        /// Seconds since the Unix epoch. A value above long.MaxValue makes Convert.ToInt64 throw
        /// OverflowException, and one beyond DateTimeOffset's range makes FromUnixTimeSeconds
        /// throw.
        /// </summary>
        public DateTimeOffset CertificateExpirationDateTimeOffset => DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(CertificateExpirationDate));

        public ulong TseExportSize => GetLongFromByteArray(72, false);

        /// <summary>
        /// Example: bytes 00 01 02 03 at offsets 80 to 83 give version 1.2.3. The major part is
        /// big-endian 16-bit, and minor and build are single bytes.
        /// </summary>
        public Version TseHardwareVersion => new Version(GetShortFromByteArray(80, false),
                                                         ByteArray.Skip(82).First(),
                                                         ByteArray.Skip(83).First());

        public Version TseSoftwareVersion => new Version(GetShortFromByteArray(84, false),
                                                         ByteArray.Skip(86).First(),
                                                         ByteArray.Skip(87).First());

        public string TseFormFactor => DecodeAscii(88, 4);

        public uint MaxTimeSynchronizationDelay => GetIntFromByteArray(94, false);

        public uint MaxUpdateDelay => GetIntFromByteArray(98, false);

        public uint LastHeaderBlockIndex => GetIntFromByteArray(102, false);

        /// <summary>
        /// The little-endian length is capped at 100, so the key never extends past byte 207.
        /// </summary>
        public ushort TsePublicKeyLength => GetShortFromByteArray(106) <= 100 ? GetShortFromByteArray(106) : (ushort) 100;

        /// <summary>
        /// Takes up to TsePublicKeyLength bytes from offset 108. It then drops trailing zero bytes
        /// by reversing, skipping leading zeros and reversing back. Example: length 4 over 04 AB 00
        /// 00 gives 04 AB.
        /// </summary>
        public byte[] TsePublicKey => ByteArray.Skip(108)
                                                .Take(TsePublicKeyLength)
                                                .Reverse()
                                                .SkipWhile(x => x == 0)
                                                .Reverse()
                                                .ToArray();

        /// <summary>
        /// Lowercase hex with the dashes removed. Example: 04 AB becomes "04ab".
        /// </summary>
        public string TsePublicKeyString => BitConverter.ToString(TsePublicKey, 0).Replace("-", string.Empty).ToLower();

        /// <summary>
        /// The buffer is always 512 bytes, so this always takes 32 bytes and yields 64 hex
        /// characters.
        /// </summary>
        public string TseSerial => BitConverter.ToString(ByteArray.Skip(256).Take(32).ToArray()).Replace("-", string.Empty).ToLower();

        public string TseDescription => DecodeAscii(288, 128);

        public string CspKeyReference => DecodeAscii(212, 8);

        /// <summary>
        /// Example output: "&lt;serial hex&gt;: &lt;state&gt; (&lt;form factor&gt;)".
        /// </summary>
        public override string ToString()
        {
            return $"{TseSerial}: {TseInitializationState} ({TseFormFactor})";
        }
    }
}
