using System;
using System.Collections.Generic;

namespace PreInstallChecker.Checks
{
    /// <summary>
    /// What SystemProbe read from the machine. An item it could not read stays null, 0 or
    /// Unknown, which CheckEvaluator reports as unknown.
    /// </summary>
    public sealed class SystemSnapshot
    {
        public bool? SecureBootEnabled { get; init; }
        public FirmwareKind Firmware { get; init; }
        public CodeIntegrityOptions? CiOptions { get; init; }

        /// <summary>Null: the log could not be read; empty: nothing was blocked.</summary>
        public IReadOnlyList<string>? BlockedDriverEvents { get; init; }

        public OsArchitecture Architecture { get; init; }
        public string ProductName { get; init; } = "";
        public string DisplayVersion { get; init; } = "";
        public int Build { get; init; }
        public int Ubr { get; init; }
        public int Major { get; init; }
        public bool IsServer { get; init; }
        public bool? HvciRunning { get; init; }
        public bool? HvciConfigured { get; init; }
        public int? SmartAppControlState { get; init; }
        public string? CpuName { get; init; }

        /// <summary>The outer hypervisor's name, or null on a physical PC.</summary>
        public string? RunningInsideVmOf { get; init; }

        public bool? HyperVRunning { get; init; }
        public bool? CpuVirtExtensions { get; init; }
        public bool? VirtFirmwareEnabled { get; init; }
        public bool? Slat { get; init; }

        /// <summary>0 when it could not be read.</summary>
        public ulong TotalRamBytes { get; init; }

        public string SystemDrive { get; init; } = "";
        public ulong? SystemDriveFreeBytes { get; init; }
        public int? BitLockerProtection { get; init; }
        public bool? PendingReboot { get; init; }
        public bool IsAdmin { get; init; }
    }

    public enum FirmwareKind
    {
        Unknown,
        Uefi,
        LegacyBios
    }

    public enum OsArchitecture
    {
        Unknown,
        X64,
        Arm64,
        X86
    }

    /// <summary>Windows' CODEINTEGRITY_OPTION bits, as NtQuerySystemInformation returns them.</summary>
    [Flags]
    public enum CodeIntegrityOptions : uint
    {
        Enabled = 0x01,
        TestSign = 0x02,
        UmciEnabled = 0x04,
        UmciAuditMode = 0x08
    }
}
