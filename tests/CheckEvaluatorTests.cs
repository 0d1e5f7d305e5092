using System.Linq;
using PreInstallChecker.Checks;
using Xunit;

namespace PreInstallChecker.Tests
{
    public class CheckEvaluatorTests
    {
        /// <summary>
        /// 1 GiB is 1073741824 bytes, so the thresholds below are exact byte counts.
        /// </summary>
        private const ulong GiB = 1024UL * 1024UL * 1024UL;

        [Theory]
        [InlineData(true, FirmwareKind.Uefi, CheckStatus.Fail, "On")]
        [InlineData(false, FirmwareKind.LegacyBios, CheckStatus.Pass, "Not present (Legacy BIOS)")]
        [InlineData(false, FirmwareKind.Uefi, CheckStatus.Pass, "Off")]
        [InlineData(null, FirmwareKind.Unknown, CheckStatus.Warning, "Unknown")]
        public void SecureBoot(bool? enabled, FirmwareKind firmware, CheckStatus status, string detail)
        {
            var r = CheckEvaluator.SecureBoot(new SystemSnapshot { SecureBootEnabled = enabled, Firmware = firmware });
            Assert.Equal((status, detail), (r.Status, r.Detail));
            // A Fix must be attached exactly when the result is not Pass.
            Assert.Equal(status != CheckStatus.Pass, r.Fix != null);
        }

        [Theory]
        [InlineData(null, CheckStatus.Info, "Could not be read")]
        [InlineData(0u, CheckStatus.Info, "Temporarily DISABLED")]
        [InlineData(3u, CheckStatus.Pass, "Test mode is on")]
        [InlineData(1u, CheckStatus.Pass, "Normal")]
        public void SigningMode(uint? options, CheckStatus status, string detail)
        {
            var r = CheckEvaluator.SigningMode(new SystemSnapshot { CiOptions = (CodeIntegrityOptions?)options });
            Assert.Equal(status, r.Status);
            Assert.StartsWith(detail, r.Detail);
        }

        /// <summary>
        /// A null list means the events could not be read (Info); an empty list means none were
        /// found (Pass).
        /// </summary>
        [Theory]
        [InlineData(null, CheckStatus.Info)]
        [InlineData(0, CheckStatus.Pass)]
        [InlineData(2, CheckStatus.Warning)]
        public void BlockedDriverEventsTellUnreadFromNone(int? count, CheckStatus status)
        {
            var events = count == null ? null : Enumerable.Range(1, count.Value).Select(i => "VBoxSup.sys " + i).ToList();
            var r = CheckEvaluator.BlockedDriverEvents(new SystemSnapshot { BlockedDriverEvents = events });
            Assert.Equal(status, r.Status);
            // Matching events are joined with "\n" in their original order.
            if (count == 2) Assert.Equal("VBoxSup.sys 1\nVBoxSup.sys 2", r.Detail);
        }

        /// <summary>
        /// Major 9 fails even on a server, so the version check must run before the server warning.
        /// </summary>
        [Theory]
        [InlineData(9, true, CheckStatus.Fail)]
        [InlineData(10, true, CheckStatus.Warning)]
        [InlineData(10, false, CheckStatus.Pass)]
        public void OsVersionFailsOldBeforeWarningServer(int major, bool server, CheckStatus status)
        {
            var r = CheckEvaluator.OsVersion(new SystemSnapshot
            {
                Major = major, IsServer = server, ProductName = "Windows 10 Pro", Build = 19045, Ubr = 1
            });
            Assert.Equal(status, r.Status);
            // The detail is always "ProductName (build Build.Ubr)", whatever the status.
            Assert.Equal("Windows 10 Pro (build 19045.1)", r.Detail);
        }

        /// <summary>
        /// A running HVCI outranks configuration. Configured-but-not-running still warns. An
        /// unknown running state with configuration off counts as Off.
        /// </summary>
        [Theory]
        [InlineData(true, false, CheckStatus.Warning, "On")]
        [InlineData(false, true, CheckStatus.Warning, "Enabled in configuration, takes effect after restart")]
        [InlineData(null, null, CheckStatus.Info, "Unknown")]
        [InlineData(null, false, CheckStatus.Pass, "Off")]
        public void Hvci(bool? running, bool? configured, CheckStatus status, string detail)
        {
            var r = CheckEvaluator.Hvci(new SystemSnapshot { HvciRunning = running, HvciConfigured = configured });
            Assert.Equal((status, detail), (r.Status, r.Detail));
        }

        /// <summary>
        /// Unreadable options give Info regardless of SAC. With SAC state 1 a policy still reports
        /// "None". State 0 or null lets the policy show as enforced or audit.
        /// </summary>
        [Theory]
        [InlineData(null, null, CheckStatus.Info, "Unknown")]
        [InlineData(5u, 1, CheckStatus.Pass, "None")]
        [InlineData(5u, 0, CheckStatus.Warning, "Policy present and enforced")]
        [InlineData(13u, null, CheckStatus.Warning, "Policy present (audit mode)")]
        [InlineData(1u, null, CheckStatus.Pass, "None")]
        public void AppControlSkipsEnforcementWhileSmartAppControlIsOn(uint? options, int? sac, CheckStatus status, string detail)
        {
            var r = CheckEvaluator.AppControlPolicy(new SystemSnapshot
            {
                CiOptions = (CodeIntegrityOptions?)options, SmartAppControlState = sac
            });
            Assert.Equal((status, detail), (r.Status, r.Detail));
        }

        /// <summary>
        /// Each row changes one input from the row before, pinning the branch order: VM, Hyper-V,
        /// extensions, firmware, then SLAT.
        /// </summary>
        [Theory]
        [InlineData("VMware", true, false, false, false, CheckStatus.Warning, "This Windows is running inside a virtual machine (VMware)")]
        [InlineData(null, true, false, false, false, CheckStatus.Pass, "Enabled (in use by Hyper-V)")]
        [InlineData(null, false, false, false, true, CheckStatus.Fail, "Not supported by the CPU")]
        [InlineData(null, false, true, false, true, CheckStatus.Fail, "Supported by the CPU but DISABLED in BIOS/UEFI")]
        [InlineData(null, false, true, null, true, CheckStatus.Warning, "Unknown")]
        [InlineData(null, false, true, true, false, CheckStatus.Warning, "Enabled, but the CPU has no SLAT")]
        [InlineData(null, false, true, true, null, CheckStatus.Pass, "Enabled — Test CPU")]
        public void CpuVirtualizationBranchOrder(string? vm, bool? hyperV, bool? extensions, bool? firmware, bool? slat,
            CheckStatus status, string detail)
        {
            var r = CheckEvaluator.CpuVirtualization(new SystemSnapshot
            {
                RunningInsideVmOf = vm, HyperVRunning = hyperV, CpuVirtExtensions = extensions,
                VirtFirmwareEnabled = firmware, Slat = slat, CpuName = "Test CPU"
            });
            Assert.Equal(status, r.Status);
            // StartsWith, because a Pass detail carries the CPU name after the dash.
            Assert.StartsWith(detail, r.Detail);
        }

        /// <summary>
        /// Protection 1 is only Info when Secure Boot is known to be off; unknown Secure Boot
        /// warns.
        /// </summary>
        [Theory]
        [InlineData(null, true, CheckStatus.Info)]
        [InlineData(2, true, CheckStatus.Pass)]
        [InlineData(3, true, CheckStatus.Warning)]
        [InlineData(1, false, CheckStatus.Info)]
        [InlineData(1, null, CheckStatus.Warning)]
        public void BitLockerWarnsUnlessSecureBootIsOff(int? protection, bool? secureBoot, CheckStatus status)
        {
            var r = CheckEvaluator.BitLocker(new SystemSnapshot
            {
                BitLockerProtection = protection, SecureBootEnabled = secureBoot, SystemDrive = "C:"
            });
            Assert.Equal(status, r.Status);
        }

        /// <summary>
        /// 0 bytes means unread. Fail ends at 3.5 GiB: 3758096383 fails and 3758096384 warns. 7.5
        /// GiB (8053063680) passes.
        /// </summary>
        [Theory]
        [InlineData(0UL, CheckStatus.Info)]
        [InlineData(3 * GiB + GiB / 2 - 1, CheckStatus.Fail)]
        [InlineData(3 * GiB + GiB / 2, CheckStatus.Warning)]
        [InlineData(7 * GiB + GiB / 2, CheckStatus.Pass)]
        public void MemoryThresholds(ulong bytes, CheckStatus status)
        {
            Assert.Equal(status, CheckEvaluator.Memory(new SystemSnapshot { TotalRamBytes = bytes }).Status);
        }

        /// <summary>
        /// 2147483647 bytes fails and exactly 2 GiB (2147483648) warns.
        /// </summary>
        [Theory]
        [InlineData(null, CheckStatus.Info)]
        [InlineData(2 * GiB - 1, CheckStatus.Fail)]
        [InlineData(2 * GiB, CheckStatus.Warning)]
        [InlineData(20 * GiB, CheckStatus.Pass)]
        public void DiskThresholds(ulong? free, CheckStatus status)
        {
            var r = CheckEvaluator.Disk(new SystemSnapshot { SystemDriveFreeBytes = free, SystemDrive = "D:" });
            Assert.Equal(status, r.Status);
            // The title names the snapshot's system drive, not a fixed letter.
            Assert.Equal("Free space on D:", r.Title);
        }

        /// <summary>
        /// Only client builds from 26100 upward report Info; 26099 and any server build pass.
        /// </summary>
        [Theory]
        [InlineData(26100, false, CheckStatus.Info)]
        [InlineData(26099, false, CheckStatus.Pass)]
        [InlineData(26100, true, CheckStatus.Pass)]
        public void CrossSignPolicyAppliesFrom26100OnClientOnly(int build, bool server, CheckStatus status)
        {
            var r = CheckEvaluator.CrossSignPolicy(new SystemSnapshot { Build = build, IsServer = server });
            Assert.Equal(status, r.Status);
        }

        /// <summary>
        /// Any Fail gives Blocked, any Warning gives ReadyWithWarnings, and Info never lowers
        /// Ready.
        /// </summary>
        [Theory]
        [InlineData(OverallVerdict.Ready, CheckStatus.Pass, CheckStatus.Info)]
        [InlineData(OverallVerdict.ReadyWithWarnings, CheckStatus.Info, CheckStatus.Warning, CheckStatus.Pass)]
        [InlineData(OverallVerdict.Blocked, CheckStatus.Warning, CheckStatus.Fail, CheckStatus.Warning)]
        public void VerdictFailOutranksWarningAndInfoNeverCounts(OverallVerdict verdict, params CheckStatus[] statuses)
        {
            var results = statuses.Select(s => new CheckResult("id", "title", s, "detail", "impact", null));
            Assert.Equal(verdict, CheckEvaluator.Verdict(results));
        }
    }
}
