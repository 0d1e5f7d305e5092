using System;
using PreInstallChecker.Checks;
using Xunit;

namespace PreInstallChecker.Tests
{
    public class SystemProbeTests
    {
        /// <summary>
        /// The real probe runs here, so the checks apply only off Windows.
        /// </summary>
        [Fact]
        public void CollectLeavesWindowsOnlyItemsUnknownOffWindows()
        {
            // Off Windows every Windows API fails, which is the probe's "cannot be read" path.
            if (OperatingSystem.IsWindows()) return;

            var s = SystemProbe.Collect();

            Assert.Equal(FirmwareKind.Unknown, s.Firmware);
            Assert.Null(s.SecureBootEnabled);
            Assert.Null(s.CiOptions);
            Assert.Null(s.BlockedDriverEvents);
            Assert.Null(s.HvciRunning);
            Assert.Null(s.HyperVRunning);
            Assert.Null(s.BitLockerProtection);
            Assert.Null(s.PendingReboot);
            // An unread RAM total stays 0, the value CheckEvaluator.Memory reports as Info.
            Assert.Equal(0UL, s.TotalRamBytes);
            Assert.False(s.IsAdmin);
        }

        /// <summary>
        /// Only names of virtual machines map to a hypervisor; physical hardware gives null.
        /// </summary>
        [Theory]
        [InlineData("innotek GmbH VirtualBox", "VirtualBox")]
        [InlineData("Dell Inc. XPS 15 9520", null)]
        public void HypervisorOfNamesOnlyVirtualMachines(string manufacturerAndModel, string? hypervisor)
        {
            Assert.Equal(hypervisor, SystemProbe.HypervisorOf(manufacturerAndModel));
        }
    }
}
