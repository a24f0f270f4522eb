/*
 * Declares a read-only status contract for a Swissbit TSE, covering firmware, storage, security
 * flags, PIN and PUK changes, counters with their limits, certificate expiry, versions, public key
 * and identifiers, plus an enum of three initialization states. Consumers read the values only
 * through getters, and the contract says nothing about how they are obtained or refreshed.
 */
using System;

namespace NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Status
{
    public interface ISwissbitStatus
    {
        string FirmwareType { get; }
        uint FirmwareId { get; }

        uint TseCapacity { get; }
        uint TseCurrentSize { get; }
        byte TseSecurity { get; }
        bool TseSecurityValidTimeSet { get; }
        bool TseSecuritySelfTestPassed { get; }
        bool TseSecurityCtssInterfaceActive { get; }
        bool TseTsecurityExportAllowedIfCspTestFails { get; }
        TseInitializationState TseInitializationState { get; }
        bool DataImportInitialized { get; }
        bool InitialPukChanged { get; }
        bool InitialAdminPinChanged { get; }
        bool InitialTimeAdminPinChanged { get; }
        uint TimeUntilNextSelftest { get; }
        uint StartedTransactions { get; }
        uint MaxStartedTransactions { get; }
        uint CreatedSignatures { get; }
        uint MaxSignatures { get; }
        uint RegisteredClients { get; }
        uint MaxRegisteredClients { get; }
        /// <summary>
        /// The expiration is exposed both as a raw unsigned 64-bit value and as a DateTimeOffset;
        /// the interface does not define how one maps to the other.
        /// </summary>
        ulong CertificateExpirationDate { get; }
        DateTimeOffset CertificateExpirationDateTimeOffset { get; }
        ulong TseExportSize { get; }
        Version TseHardwareVersion { get; }
        Version TseSoftwareVersion { get; }
        string TseFormFactor { get; }
        uint MaxTimeSynchronizationDelay { get; }
        uint MaxUpdateDelay { get; }
        uint LastHeaderBlockIndex { get; }
        /// <summary>
        /// This 16-bit count is declared separately from TsePublicKey, and the interface does not
        /// tie it to that array's length.
        /// </summary>
        ushort TsePublicKeyLength { get; }
        byte[] TsePublicKey { get; }
        string TsePublicKeyString { get; }
        string TseSerial { get; }
        string TseDescription { get; }
        string CspKeyReference { get; }
    }

    /// <summary>
    /// Explicit values 0 to 2 fix the integer codes; an out-of-range integer still casts without
    /// error but matches no named member.
    /// </summary>
    public enum TseInitializationState
    {
        Uninitialized = 0,
        Initialized = 1,
        Decommissioned = 2
    }
}
