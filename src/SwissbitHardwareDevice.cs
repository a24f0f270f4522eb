/*
 * Finds security devices that appear as files on local drives and reads their 512-byte status
 * block. GetLocalSecuritySystems scans drives lazily. For each drive whose root holds both
 * TSE_COMM.DAT and TSE_INFO.DAT, it reads the status file and yields a device that keeps both
 * paths and inherits the parsed status. ReadStatusFile opens the file with write-through plus a
 * no-buffering flag. GetStatus returns a freshly read status without the paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Status;

namespace NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit
{
    public class SwissbitHardwareDevice : SwissbitStatus
    {
        public string StatusFilePath { get; }

        public string CommunicationFilePath { get; }

        /// <summary>
        /// The value matches the Windows FILE_FLAG_NO_BUFFERING flag. FileOptions has no named
        /// member for it, so the raw flag is cast.
        /// </summary>
        public const FileOptions FileFlagNoBuffering = (FileOptions)0x20000000;

        /// <summary>
        /// Base constructors run first, so a null or wrongly sized status array throws before the
        /// path checks. An empty path throws ArgumentNullException, just as a null one does.
        /// </summary>
        public SwissbitHardwareDevice(string statusFilePath, string communicationFilePath, byte[] statusBytes) : base(statusBytes)
        {
            if (string.IsNullOrEmpty(statusFilePath))
            {
                throw new ArgumentNullException(nameof(statusFilePath));
            }

            if (string.IsNullOrEmpty(communicationFilePath))
            {
                throw new ArgumentNullException(nameof(communicationFilePath));
            }

            if (statusBytes == null)
            {
                throw new ArgumentNullException(nameof(statusBytes));
            }

            StatusFilePath = statusFilePath;
            CommunicationFilePath = communicationFilePath;
        }

        public override string ToString()
        {
            // Example: a status file at E:\TSE_INFO.DAT prints as "E:\: " followed by the base
            // text.
            return $"{Path.GetDirectoryName(StatusFilePath)}: {base.ToString()}";
        }

        public static IEnumerable<SwissbitHardwareDevice> GetLocalSecuritySystems()
        {
            var drives = DriveInfo.GetDrives();

            // Drives are listed when iteration starts, not when this method is called. An
            // exception from ReadStatusFile ends the enumeration for the caller.
            foreach (var drive in drives.Where(w => w.DriveType == DriveType.Removable || w.DriveType == DriveType.Fixed || w.DriveType == DriveType.Unknown))
            {
                var communicationFile = Path.Combine(drive.RootDirectory.FullName, "TSE_COMM.DAT");
                var statusFile = Path.Combine(drive.RootDirectory.FullName, "TSE_INFO.DAT");

                if (File.Exists(communicationFile) && File.Exists(statusFile))
                {
                    yield return new SwissbitHardwareDevice(statusFile, communicationFile, ReadStatusFile(statusFile));
                }
            }
        }

        public static byte[] ReadStatusFile(string statusFile)
        {
            // Fixed at 512 bytes, so the SwissbitStatus length check passes. If the read fills
            // fewer bytes, the rest stay zero.
            var statusBytes = new byte[512];

            // FileShare.Read allows other readers but blocks writers while the file is open.
            using (var statFile = new FileStream(statusFile,
                                                 FileMode.Open,
                                                 FileAccess.Read,
                                                 FileShare.Read,
                                                 4096,
                                                 FileOptions.WriteThrough | FileFlagNoBuffering))
            {
                statFile.Read(statusBytes, 0, 512);
                statFile.Flush();
            }

            return statusBytes;
        }

        public static SwissbitStatus GetStatus(string statusFile)
        {
            return new SwissbitStatus(ReadStatusFile(statusFile));
        }
    }
}
