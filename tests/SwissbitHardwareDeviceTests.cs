/*
 * Exercises SwissbitHardwareDevice against real files. GetStatus and ReadStatusFile read a
 * temporary status file, and GetLocalSecuritySystems looks at directories bind-mounted so they
 * show up as local mounts. The second test starts the system mount and umount commands, so the
 * caller must be allowed to mount.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace NorleZo.Fiscalisation.Implementation.Germany.Tse.Swissbit.Tests
{
    public class SwissbitHardwareDeviceTests
    {
        [Fact]
        public void GetStatusReadsTheStatusFile()
        {
            var block = SwissbitStatusTests.BuildBlock();
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, block);
                Assert.Equal($"{SwissbitStatusTests.Serial}: Decommissioned (uSD)", SwissbitHardwareDevice.GetStatus(path).ToString());

                // A 40-byte file is still read as a full 512-byte block, with the missing 472
                // bytes coming back as zeros (40 + 472 = 512).
                File.WriteAllBytes(path, block.Take(40).ToArray());
                Assert.Equal(block.Take(40).Concat(new byte[472]), SwissbitHardwareDevice.ReadStatusFile(path));
            }
            finally
            {
                File.Delete(path);
            }

            // This runs after the finally block has deleted the file, so the path no longer
            // exists.
            Assert.Throws<FileNotFoundException>(() => SwissbitHardwareDevice.GetStatus(path));
        }

        [Fact]
        public void GetLocalSecuritySystemsFindsAMountedModule()
        {
            var block = SwissbitStatusTests.BuildBlock();
            var module = Directory.CreateTempSubdirectory().FullName;
            var infoOnly = Directory.CreateTempSubdirectory().FullName;
            var moduleMount = Directory.CreateTempSubdirectory().FullName;
            var infoOnlyMount = Directory.CreateTempSubdirectory().FullName;
            // Only the first directory gets both TSE_INFO.DAT and TSE_COMM.DAT. The second has
            // just the status file, and the test expects it to be skipped.
            File.WriteAllBytes(Path.Combine(module, "TSE_INFO.DAT"), block);
            File.WriteAllBytes(Path.Combine(module, "TSE_COMM.DAT"), new byte[0]);
            File.WriteAllBytes(Path.Combine(infoOnly, "TSE_INFO.DAT"), block);
            try
            {
                Run("mount", "--bind", module, moduleMount);
                Run("mount", "--bind", infoOnly, infoOnlyMount);

                // Filtering on the two mount points keeps any other modules mounted on the machine
                // from breaking the single-result assertion.
                var devices = SwissbitHardwareDevice.GetLocalSecuritySystems()
                                                    .Where(d => d.StatusFilePath.StartsWith(moduleMount) || d.StatusFilePath.StartsWith(infoOnlyMount))
                                                    .ToList();

                var device = Assert.Single(devices);
                Assert.Equal(Path.Combine(moduleMount, "TSE_INFO.DAT"), device.StatusFilePath);
                Assert.Equal(Path.Combine(moduleMount, "TSE_COMM.DAT"), device.CommunicationFilePath);
                Assert.Equal(SwissbitStatusTests.Serial, device.TseSerial);
                // The device's text starts with its mount point, while a status read by path
                // starts with the serial.
                Assert.StartsWith($"{moduleMount}: ", device.ToString());
            }
            finally
            {
                Run("umount", moduleMount);
                Run("umount", infoOnlyMount);
                foreach (var folder in new[] { module, infoOnly, moduleMount, infoOnlyMount })
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        private static void Run(string command, params string[] arguments)
        {
            // Waiting for exit makes sure each mount exists before enumeration starts, and is gone
            // before the folders are deleted.
            using (var process = Process.Start(new ProcessStartInfo(command, arguments)))
            {
                process.WaitForExit();
            }
        }
    }
}
