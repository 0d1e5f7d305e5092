/*
 * Turns a SystemSnapshot into a fixed list of readiness results and rolls them up into one overall
 * verdict with matching header texts. Evaluate calls each check method once, in a set order, and
 * each method reads only the snapshot it is given. Each check returns a CheckResult with a status
 * of Pass, Info, Warning or Fail, a detail line, an impact text and an optional remedy. Verdict
 * then ranks the list by its worst status, and Headline and SubHeadline map that verdict to text.
 * The methods keep no state between calls, so they can run in any order and as often as needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PreInstallChecker.Checks
{
    /// <summary>
    /// Stateless holder of the check rules. Each check method is a pure mapping from snapshot
    /// fields to one CheckResult, and a result's status is what feeds Verdict.
    /// </summary>
    public static class CheckEvaluator
    {
        /// <summary>
        /// Bytes in one gibibyte (1073741824). The RAM and disk thresholds and the displayed sizes
        /// divide by this value, so a "GB" label here means binary gigabytes: 17179869184 bytes is
        /// shown as "16 GB".
        /// </summary>
        private const ulong GiB = 1024UL * 1024UL * 1024UL;

        /// <summary>
        /// A getter with no backing field, so the text is built again each time a check reads it
        /// and never kept between calls.
        /// </summary>
        private static string Unknown { get { return Localization.Loc.T("Unknown", "Không xác định"); } }

        /// <summary>Turns the raw snapshot into ordered, plain-language check results.</summary>
        public static IReadOnlyList<CheckResult> Evaluate(SystemSnapshot s)
        {
            // Builds a new 16-element array on each call. The array order sets the order of the
            // returned list, and it differs from the order the methods are declared in. A check
            // method left out of this list produces no result, so it also plays no part in
            // Verdict.
            return new[]
            {
                SecureBoot(s),
                SigningMode(s),
                BlockedDriverEvents(s),
                Architecture(s),
                OsVersion(s),
                Hvci(s),
                SmartAppControl(s),
                AppControlPolicy(s),
                CpuVirtualization(s),
                HyperV(s),
                BitLocker(s),
                Memory(s),
                Disk(s),
                PendingReboot(s),
                CrossSignPolicy(s),
                Admin(s)
            };
        }

        /// <summary>
        /// Picks the most severe outcome. Any Fail gives Blocked. Otherwise any Warning gives
        /// ReadyWithWarnings. Info and Pass never lower the verdict, so an empty sequence, or one
        /// with only Pass and Info results, is Ready.
        /// </summary>
        public static OverallVerdict Verdict(IEnumerable<CheckResult> results)
        {
            // Copies the sequence into a list once, because the two Any scans below would
            // otherwise enumerate a lazy source twice. A null argument makes the List constructor
            // throw ArgumentNullException.
            var list = new List<CheckResult>(results);
            // Fail is checked first, so a list with both Fail and Warning entries is Blocked, not
            // ReadyWithWarnings.
            if (list.Any(r => r.Status == CheckStatus.Fail)) return OverallVerdict.Blocked;
            if (list.Any(r => r.Status == CheckStatus.Warning)) return OverallVerdict.ReadyWithWarnings;
            return OverallVerdict.Ready;
        }

        internal static CheckResult SecureBoot(SystemSnapshot s)
        {
            // The same impact text is attached to all four outcomes below. Only the Fail and
            // unknown outcomes also carry the step list in fix.
            string impact = Localization.Loc.T("RENBENEXBoxPlus host drivers (VBoxSup.sys, VBoxNetLwf.sys, VMMR0.r0…) are signed with the RENBENEX certificate plus a "
                + "GlobalSign cross-cert, NOT signed by Microsoft (attestation/WHQL). Since Windows 10 1607, when Secure Boot is on Windows "
                + "only loads kernel drivers signed by Microsoft ⇒ VBoxSup is blocked (error 577, VERR_VM_DRIVER_NOT_INSTALLED) and no "
                + "virtual machine can run. Secure Boot also locks out test mode (bcdedit /set testsigning is refused).",
                "Driver host của RENBENEXBoxPlus (VBoxSup.sys, VBoxNetLwf.sys, VMMR0.r0…) được ký bằng chứng chỉ RENBENEX kèm cross-cert GlobalSign, "
                + "KHÔNG qua Microsoft ký (attestation/WHQL). Từ Windows 10 1607, khi Secure Boot bật Windows chỉ nạp driver kernel có chữ ký "
                + "Microsoft ⇒ VBoxSup bị chặn (lỗi 577, VERR_VM_DRIVER_NOT_INSTALLED), không máy ảo nào chạy được. Secure Boot bật cũng khoá "
                + "luôn test mode (bcdedit /set testsigning bị từ chối).");
            // Step 1 points at the BitLocker check, which gives a Warning with its own preparation
            // commands whenever BitLocker protection is on and Secure Boot is not known to be off.
            string fix = Localization.Loc.T(
                "1) If BitLocker is on for the system drive: save the recovery key and suspend BitLocker (see the BitLocker item).\n"
                + "2) Boot into UEFI/BIOS (the \"Restart to UEFI\" button below, or Settings → System → Recovery → Advanced startup → UEFI Firmware Settings).\n"
                + "3) Under Security/Boot → Secure Boot = Disabled (some machines require a supervisor password first, or choosing \"Other OS\").\n"
                + "4) Save, restart into Windows and run this tool again.",
                "1) Nếu ổ hệ thống bật BitLocker: lưu recovery key và tạm dừng BitLocker (xem mục BitLocker).\n"
                + "2) Khởi động vào UEFI/BIOS (nút \"Khởi động vào UEFI\" bên dưới, hoặc Settings → System → Recovery → Advanced startup → UEFI Firmware Settings).\n"
                + "3) Mục Security/Boot → Secure Boot = Disabled (một số máy phải đặt mật khẩu supervisor trước, hoặc chọn \"Other OS\").\n"
                + "4) Lưu, khởi động lại vào Windows và chạy lại công cụ này.");

            // SecureBootEnabled is a nullable bool. Comparing with == true leaves null for the
            // final unknown branch instead of treating it as on or off.
            if (s.SecureBootEnabled == true)
            {
                return new CheckResult("secureboot", "Secure Boot", CheckStatus.Fail,
                    Localization.Loc.T("On", "Đang bật"), impact, fix);
            }

            // The firmware kind is only consulted when Secure Boot reads as false. A null reading
            // on a Legacy BIOS machine still reaches the unknown Warning at the end.
            if (s.SecureBootEnabled == false && s.Firmware == FirmwareKind.LegacyBios)
            {
                // No UEFI ⇒ no Secure Boot at all; nothing to reboot for.
                return new CheckResult("secureboot", "Secure Boot", CheckStatus.Pass,
                    Localization.Loc.T("Not present (Legacy BIOS)", "Không có (Legacy BIOS)"), impact, null);
            }

            // Any other firmware kind with Secure Boot off passes with the plain "Off" detail.
            if (s.SecureBootEnabled == false)
            {
                return new CheckResult("secureboot", "Secure Boot", CheckStatus.Pass, Localization.Loc.T("Off", "Đã tắt"), impact, null);
            }

            // Unknown state: a Warning whose remedy is a manual msinfo32 check with the full fix
            // steps appended, so the user can verify the state and then act.
            return new CheckResult("secureboot", "Secure Boot", CheckStatus.Warning, Unknown, impact,
                Localization.Loc.T("Open msinfo32 → System Summary → \"Secure Boot State\" must be Off or Unsupported. ",
                    "Mở msinfo32 → System Summary → \"Secure Boot State\" phải là Off hoặc Unsupported. ") + fix);
        }

        /// <summary>
        /// Reports the code integrity flags but never returns Warning or Fail, so this item can
        /// never change the overall verdict.
        /// </summary>
        internal static CheckResult SigningMode(SystemSnapshot s)
        {
            var title = Localization.Loc.T("Driver signature enforcement mode", "Chế độ kiểm tra chữ ký driver");
            var impact = Localization.Loc.T("RENBENEXBoxPlus does not need test mode: the driver signatures embed a GlobalSign → Microsoft Code Verification Root "
                + "cross-cert, which Windows accepts when Secure Boot is off. Test mode is only an alternative (accepts any signature) "
                + "and can only be enabled with Secure Boot off.",
                "RENBENEXBoxPlus không cần test mode: chữ ký driver nhúng cross-cert GlobalSign → Microsoft Code Verification Root, được Windows "
                + "nhận khi Secure Boot tắt. Test mode chỉ là đường thay thế (nhận mọi chữ ký), và chỉ bật được khi Secure Boot tắt.");

            // Disabling driver signature enforcement (F8) is a one-boot override: the flags shown here
            // are NOT enforced on the next boot, so the RENBENEXBoxPlus drivers still need Secure Boot off.
            string restartCaveat = Localization.Loc.T("Only applies to this boot. After a restart, the RENBENEXBoxPlus drivers still need Secure Boot off. ",
                "Chỉ có hiệu lực cho lần khởi động này. Sau khi khởi động lại, driver RENBENEXBoxPlus vẫn cần Secure Boot tắt. ");
            // CiOptions is a nullable flags value. Null means the options could not be read and
            // gives an Info result.
            var ci = s.CiOptions;
            if (ci == null)
                return new CheckResult("ci", title, CheckStatus.Info, Localization.Loc.T("Could not be read", "Không đọc được"), impact, null);

            // The Enabled flag is tested before TestSign. A value without Enabled is reported as
            // temporarily disabled even if TestSign is also set, and the one-boot caveat is put
            // before the impact text.
            if (!ci.Value.HasFlag(CodeIntegrityOptions.Enabled))
                return new CheckResult("ci", title, CheckStatus.Info,
                    Localization.Loc.T("Temporarily DISABLED (F8 \"Disable driver signature enforcement\" / kernel debugger)",
                        "Đang TẮT tạm thời (F8 \"Disable driver signature enforcement\" / kernel debugger)"),
                    restartCaveat + impact, null);

            // Test mode and normal mode both pass. The impact text explains that test mode is an
            // alternative path, not a requirement.
            if (ci.Value.HasFlag(CodeIntegrityOptions.TestSign))
                return new CheckResult("ci", title, CheckStatus.Pass, Localization.Loc.T("Test mode is on", "Test mode đang bật"), impact, null);

            return new CheckResult("ci", title, CheckStatus.Pass, Localization.Loc.T("Normal (no test mode)", "Bình thường (không test mode)"), impact, null);
        }

        /// <summary>
        /// Three outcomes: null list → Info because the log could not be read, empty list → Pass,
        /// any entries → Warning.
        /// </summary>
        internal static CheckResult BlockedDriverEvents(SystemSnapshot s)
        {
            string title = Localization.Loc.T("Driver block history (CodeIntegrity, 30 days)", "Lịch sử chặn driver (CodeIntegrity, 30 ngày)");
            string impact = Localization.Loc.T("If you previously tried installing RENBENEXBoxPlus/VirtualBox and Windows refused to load a driver, the "
                + "Microsoft-Windows-CodeIntegrity/Operational log records the file name — the most direct evidence that this machine's "
                + "current policy blocks the drivers.",
                "Nếu trước đây đã thử cài RENBENEXBoxPlus/VirtualBox và Windows từ chối nạp driver, log Microsoft-Windows-CodeIntegrity/Operational "
                + "ghi lại tên file — đây là bằng chứng trực tiếp nhất rằng chính sách hiện tại của máy chặn driver.");

            // Null and empty are kept apart on purpose. A log that could not be read is not
            // evidence that no driver was blocked, so only an empty list passes.
            if (s.BlockedDriverEvents == null)
                return new CheckResult("cievents", title, CheckStatus.Info,
                    Localization.Loc.T("Could not read the log (run again as Administrator to check this item)",
                        "Không đọc được log (chạy lại bằng quyền Administrator để kiểm tra mục này)"), impact, null);

            if (s.BlockedDriverEvents.Count == 0)
                return new CheckResult("cievents", title, CheckStatus.Pass,
                    Localization.Loc.T("No VBox/RENBENEXBox driver has been blocked", "Không có driver VBox/RENBENEXBox nào bị chặn"), impact, null);

            // Each recorded event becomes one line of the detail, so two events give a two-line
            // detail. The remedy asks the user to compare the event times with their own
            // configuration changes.
            return new CheckResult("cievents", title, CheckStatus.Warning,
                string.Join("\n", s.BlockedDriverEvents), impact,
                Localization.Loc.T("Compare the timestamps: if you turned off Secure Boot / Memory Integrity afterwards, you can ignore these. "
                    + "If an event is newer than your last configuration change, send this report to RENBENEX support.",
                    "Đối chiếu thời điểm: nếu sau đó bạn đã tắt Secure Boot / Memory Integrity thì có thể bỏ qua. "
                    + "Nếu sự kiện mới hơn lần thay đổi cấu hình, gửi báo cáo này cho bộ phận hỗ trợ RENBENEX."));
        }

        internal static CheckResult Architecture(SystemSnapshot s)
        {
            string title = Localization.Loc.T("Windows architecture", "Kiến trúc Windows");
            string impact = Localization.Loc.T("RENBENEXBoxPlus host drivers and VMMR0.r0 are built for amd64 (x64) only; ARM64/x86 kernels cannot load them.",
                "Driver host và VMMR0.r0 của RENBENEXBoxPlus chỉ build cho amd64 (x64); kernel ARM64/x86 không nạp được.");

            // Only X64 passes. Arm64 and X86 fail with different remedies, and any other enum
            // value falls to default as an unknown Warning.
            switch (s.Architecture)
            {
                case OsArchitecture.X64:
                    return new CheckResult("arch", title, CheckStatus.Pass, "x64", impact, null);
                case OsArchitecture.Arm64:
                    return new CheckResult("arch", title, CheckStatus.Fail, "ARM64", impact,
                        Localization.Loc.T("Not supported. You need a PC with an Intel/AMD CPU running 64-bit Windows.",
                            "Không hỗ trợ. Cần máy tính dùng CPU Intel/AMD chạy Windows 64-bit."));
                case OsArchitecture.X86:
                    return new CheckResult("arch", title, CheckStatus.Fail, "32-bit (x86)", impact,
                        Localization.Loc.T("Reinstall the 64-bit edition of Windows (the CPU must support x64).",
                            "Cài lại Windows bản 64-bit (CPU phải hỗ trợ x64)."));
                default:
                    return new CheckResult("arch", title, CheckStatus.Warning, Unknown, impact, null);
            }
        }

        internal static CheckResult OsVersion(SystemSnapshot s)
        {
            string title = Localization.Loc.T("Windows version", "Phiên bản Windows");
            // The impact text is shared by every outcome below. The server branch appends a
            // sentence to it.
            string impact = Localization.Loc.T("RENBENEXBoxPlus (VirtualBox 7.2) supports 64-bit Windows 10/11 client hosts.",
                "RENBENEXBoxPlus (VirtualBox 7.2) hỗ trợ host Windows 10/11 client 64-bit.");
            // Builds the detail before any branch, so every outcome shows it. With an empty
            // DisplayVersion, ProductName "P", Build 1000 and Ubr 5 give "P (build 1000.5)". A
            // non-empty DisplayVersion is inserted after one space.
            var detail = string.Format("{0}{1} (build {2}.{3})", s.ProductName,
                string.IsNullOrEmpty(s.DisplayVersion) ? "" : " " + s.DisplayVersion, s.Build, s.Ubr);

            // The version test comes before the server test, so a server below major version 10 is
            // reported as Fail, not as the server Warning.
            if (s.Major < 10)
            {
                return new CheckResult("os", title, CheckStatus.Fail, detail, impact,
                    Localization.Loc.T("Upgrade to Windows 10 or Windows 11.", "Nâng cấp lên Windows 10 hoặc Windows 11."));
            }

            // A server with major version 10 or higher only warns, so it does not block the
            // verdict.
            if (s.IsServer)
            {
                return new CheckResult("os", title, CheckStatus.Warning, detail,
                    impact + Localization.Loc.T(" Windows Server has not been tested with RENBENEXBoxPlus.", " Windows Server chưa được kiểm thử với RENBENEXBoxPlus."),
                    Localization.Loc.T("Prefer Windows 10/11 Pro or Home.", "Nên dùng Windows 10/11 Pro hoặc Home."));
            }

            return new CheckResult("os", title, CheckStatus.Pass, detail, impact, null);
        }

        /// <summary>
        /// Never returns Warning or Fail. When it applies, the result is Info, so it informs the
        /// user without affecting Verdict.
        /// </summary>
        internal static CheckResult CrossSignPolicy(SystemSnapshot s)
        {
            string title = Localization.Loc.T("Cross-signed driver trust policy (Windows 11 24H2+)", "Chính sách tin cậy driver cross-sign (Windows 11 24H2+)");
            string impact = Localization.Loc.T("Microsoft has announced a roadmap to stop trusting "
                + "drivers signed under the legacy cross-sign program on Windows 11 24H2 and later (starting in evaluation mode before "
                + "enforcement). RENBENEXBoxPlus drivers fall into this group. There is no public API yet to read the policy state; if the "
                + "drivers get blocked for this reason, the \"Driver block history\" item will show events after installation.",
                "Microsoft đã công bố lộ trình ngừng tin cậy driver ký theo chương trình cross-sign cũ trên Windows 11 24H2 trở lên "
                + "(bắt đầu ở chế độ đánh giá rồi mới thực thi). Driver RENBENEXBoxPlus thuộc nhóm này. Hiện chưa có API công khai để đọc "
                + "trạng thái chính sách; nếu driver bị chặn vì lý do này, mục \"Lịch sử chặn driver\" sẽ có sự kiện sau khi cài.");

            // Servers, and clients below build 26100, pass. Build 26100 itself is the first to get
            // the Info result, for example "Applies (build 26100)".
            if (s.IsServer || s.Build < 26100)
                return new CheckResult("crosssign", title, CheckStatus.Pass,
                    Localization.Loc.T("Does not apply to this Windows version", "Không áp dụng cho bản Windows này"), impact, null);

            // Both texts are formatted with the build number before they are passed on, so the
            // number appears in either one.
            return new CheckResult("crosssign", title, CheckStatus.Info,
                Localization.Loc.T(string.Format("Applies (build {0}) — keep an eye on it after installing", s.Build),
                    string.Format("Áp dụng (build {0}) — cần theo dõi sau khi cài", s.Build)), impact, null);
        }

        /// <summary>
        /// Two nullable readings combine here. A running state or a configured-but-pending state
        /// warns, both unknown gives Info, and every other mix passes.
        /// </summary>
        internal static CheckResult Hvci(SystemSnapshot s)
        {
            string impact = Localization.Loc.T("Memory Integrity runs Code Integrity inside VBS with a stricter policy: drivers must be HVCI-compatible "
                + "and the Vulnerable Driver Blocklist applies, so cross-signed drivers may be rejected. HVCI also forces Hyper-V to run "
                + "underneath, making RENBENEXBoxPlus fall back to the much slower NEM mode.",
                "Memory Integrity chạy Code Integrity trong VBS với chính sách nghiêm hơn: driver phải tương thích HVCI và áp dụng "
                + "Vulnerable Driver Blocklist, nên driver cross-sign có thể bị từ chối. HVCI cũng bắt Hyper-V chạy bên dưới, khiến "
                + "RENBENEXBoxPlus phải dùng chế độ NEM chậm hơn nhiều.");
            string fix = Localization.Loc.T("Windows Security → Device security → Core isolation details → Memory integrity = Off → restart.",
                "Windows Security → Device security → Core isolation details → Memory integrity = Off → khởi động lại.");

            // Running is checked first. HvciRunning true warns with "On" whatever the configured
            // value is.
            if (s.HvciRunning == true)
                return new CheckResult("hvci", "Memory Integrity (HVCI)", CheckStatus.Warning, Localization.Loc.T("On", "Đang bật"), impact, fix);

            // Catches the case where the feature is configured but not yet active. The same fix
            // applies, because it turns the setting off and then restarts.
            if (s.HvciConfigured == true)
                return new CheckResult("hvci", "Memory Integrity (HVCI)", CheckStatus.Warning,
                    Localization.Loc.T("Enabled in configuration, takes effect after restart", "Đã bật trong cấu hình, có hiệu lực sau khi khởi động lại"), impact, fix);

            // Only both readings null counts as unknown. Running false with configured null, or
            // running null with configured false, falls through to Pass as "Off".
            if (s.HvciRunning == null && s.HvciConfigured == null)
                return new CheckResult("hvci", "Memory Integrity (HVCI)", CheckStatus.Info, Unknown, impact, null);

            return new CheckResult("hvci", "Memory Integrity (HVCI)", CheckStatus.Pass, Localization.Loc.T("Off", "Tắt"), impact, null);
        }

        internal static CheckResult SmartAppControl(SystemSnapshot s)
        {
            string impact = Localization.Loc.T("Smart App Control blocks apps and components without reputation in Microsoft's cloud service. The installer, "
                + "VBoxSVC, VirtualBoxVM and RENBENEXBoxPlus DLLs (signed with the RENBENEX cert) may be blocked.",
                "Smart App Control chặn ứng dụng và thành phần không có danh tiếng trên dịch vụ đám mây của Microsoft. Installer, "
                + "VBoxSVC, VirtualBoxVM và các DLL của RENBENEXBoxPlus (ký cert RENBENEX) có thể bị chặn.");

            // State 1 warns, state 2 is Info, and every other value passes. In the default branch,
            // 0 is labelled "Off" and any other value "Not available".
            switch (s.SmartAppControlState)
            {
                case 1:
                    // The remedy warns that turning the feature off cannot be undone without
                    // reinstalling Windows. Because of that, the remedy is only offered in the
                    // "On" case.
                    return new CheckResult("sac", "Smart App Control", CheckStatus.Warning, Localization.Loc.T("On", "Đang bật"), impact,
                        Localization.Loc.T("Windows Security → App & browser control → Smart App Control settings → Off. "
                            + "Note: once turned off, it can only be turned back on by reinstalling Windows.",
                            "Windows Security → App & browser control → Smart App Control settings → Off. "
                            + "Lưu ý: tắt rồi chỉ bật lại được bằng cách cài lại Windows."));
                case 2:
                    return new CheckResult("sac", "Smart App Control", CheckStatus.Info,
                        Localization.Loc.T("Evaluation mode (may switch to On automatically)", "Chế độ đánh giá (có thể tự chuyển sang Bật)"), impact, null);
                default:
                    return new CheckResult("sac", "Smart App Control", CheckStatus.Pass,
                        s.SmartAppControlState == 0
                            ? Localization.Loc.T("Off", "Tắt")
                            : Localization.Loc.T("Not available on this Windows version", "Không có trên bản Windows này"), impact, null);
            }
        }

        /// <summary>
        /// Reads user-mode code integrity flags from the same CiOptions value that SigningMode
        /// uses, so one unreadable value makes both items non-failing.
        /// </summary>
        internal static CheckResult AppControlPolicy(SystemSnapshot s)
        {
            string title = Localization.Loc.T("App Control (WDAC) policy / S mode", "Chính sách App Control (WDAC) / S mode");
            string impact = Localization.Loc.T("Organization-managed machines (Intune, Device Guard) or Windows in S mode have their own Code Integrity policy that only "
                + "allows listed software/drivers — RENBENEXBoxPlus will be blocked regardless of Secure Boot.",
                "Máy quản lý bởi tổ chức (Intune, Device Guard) hoặc Windows ở S mode có chính sách Code Integrity riêng, chỉ cho phép "
                + "phần mềm/driver trong danh sách — RENBENEXBoxPlus sẽ bị chặn bất kể Secure Boot.");

            // Null options give Info, not Pass, because the policy state is unknown.
            if (s.CiOptions == null)
                return new CheckResult("wdac", title, CheckStatus.Info, Unknown, impact, null);

            var ci = s.CiOptions.Value;

            // Only the UmciEnabled flag decides the Warning. The audit-mode flag only chooses
            // which label is shown.
            bool enforced = ci.HasFlag(CodeIntegrityOptions.UmciEnabled);

            // When SmartAppControlState is 1, SmartAppControl already returns a Warning, and this
            // item falls through to Pass even if UmciEnabled is set.
            if (enforced && s.SmartAppControlState != 1)
            {
                string state = ci.HasFlag(CodeIntegrityOptions.UmciAuditMode)
                    ? Localization.Loc.T("Policy present (audit mode)", "Có chính sách (chế độ audit)")
                    : Localization.Loc.T("Policy present and enforced", "Có chính sách đang thực thi");
                return new CheckResult("wdac", title, CheckStatus.Warning, state, impact,
                    Localization.Loc.T("Company machine: ask IT to add RENBENEXBoxPlus to the allow list. "
                        + "S mode: Settings → System → Activation → Switch out of S mode.",
                        "Máy công ty: liên hệ IT để thêm RENBENEXBoxPlus vào danh sách cho phép. "
                        + "S mode: Settings → System → Activation → Switch out of S mode."));
            }

            return new CheckResult("wdac", title, CheckStatus.Pass, Localization.Loc.T("None", "Không có"), impact, null);
        }

        /// <summary>
        /// Branch order matters: running inside a VM, then Hyper-V running, then CPU support, then
        /// firmware enablement, then SLAT. The first matching condition wins.
        /// </summary>
        internal static CheckResult CpuVirtualization(SystemSnapshot s)
        {
            string title = Localization.Loc.T("Hardware virtualization (VT-x / AMD-V)", "Ảo hoá phần cứng (VT-x / AMD-V)");
            string impact = Localization.Loc.T("VirtualBox 7.x dropped software virtualization entirely: without VT-x/AMD-V no virtual machine can start. "
                + "SLAT (EPT/RVI) makes virtual machines much faster.",
                "VirtualBox 7.x đã bỏ hẳn ảo hoá bằng phần mềm: không có VT-x/AMD-V thì không máy ảo nào khởi động được. "
                + "SLAT (EPT/RVI) giúp máy ảo chạy nhanh hơn nhiều.");
            // Suffix added to most details. It is empty when no CPU name was read, otherwise " — "
            // followed by the name.
            var cpu = string.IsNullOrEmpty(s.CpuName) ? "" : " — " + s.CpuName;

            // Any non-null hypervisor name warns before the CPU fields are looked at, because
            // inside a guest those readings depend on the outer hypervisor.
            if (s.RunningInsideVmOf != null)
            {
                return new CheckResult("vtx", title, CheckStatus.Warning,
                    Localization.Loc.T("This Windows is running inside a virtual machine (" + s.RunningInsideVmOf + ")",
                        "Windows này đang chạy trong máy ảo (" + s.RunningInsideVmOf + ")"),
                    impact,
                    Localization.Loc.T("Enable nested virtualization (nested VT-x) for this VM in the outer hypervisor. Performance will be low — installing on a physical machine is recommended.",
                        "Bật nested virtualization (VT-x lồng) cho máy ảo này ở hypervisor bên ngoài. Hiệu năng sẽ thấp — nên cài trên máy thật."));
            }

            // A running Windows hypervisor is taken to mean the extensions are present and
            // enabled, so this passes without the CPU and firmware fields. The speed penalty is
            // reported separately by HyperV.
            if (s.HyperVRunning == true)
                return new CheckResult("vtx", title, CheckStatus.Pass,
                    Localization.Loc.T("Enabled (in use by Hyper-V)", "Đã bật (Hyper-V đang sử dụng)") + cpu, impact, null);

            // Only an explicit false fails. A null CPU reading falls through to the firmware
            // checks.
            if (s.CpuVirtExtensions == false)
                return new CheckResult("vtx", title, CheckStatus.Fail,
                    Localization.Loc.T("Not supported by the CPU", "CPU không hỗ trợ") + cpu, impact,
                    Localization.Loc.T("You need an Intel CPU with VT-x or an AMD CPU with AMD-V.", "Cần CPU Intel có VT-x hoặc AMD có AMD-V."));

            // CPU support that is present or unknown, with firmware enablement reading false,
            // fails with BIOS/UEFI instructions.
            if (s.VirtFirmwareEnabled == false)
                return new CheckResult("vtx", title, CheckStatus.Fail,
                    Localization.Loc.T("Supported by the CPU but DISABLED in BIOS/UEFI", "CPU hỗ trợ nhưng đang TẮT trong BIOS/UEFI") + cpu, impact,
                    Localization.Loc.T("Enter BIOS/UEFI and enable \"Intel Virtualization Technology (VT-x)\" or \"SVM Mode\" (AMD), save and restart.",
                        "Vào BIOS/UEFI bật \"Intel Virtualization Technology (VT-x)\" hoặc \"SVM Mode\" (AMD), lưu và khởi động lại."));

            // An unknown firmware state warns and points to the Task Manager check. Because this
            // test runs before the SLAT test, the SLAT result is not reported in that case.
            if (s.VirtFirmwareEnabled == null)
                return new CheckResult("vtx", title, CheckStatus.Warning, Unknown + cpu, impact,
                    Localization.Loc.T("Open Task Manager → Performance → CPU: the \"Virtualization\" line must say Enabled.",
                        "Mở Task Manager → Performance → CPU: dòng \"Virtualization\" phải là Enabled."));

            // Missing SLAT only warns, since VMs still start. A null SLAT reading passes as
            // "Enabled".
            if (s.Slat == false)
                return new CheckResult("vtx", title, CheckStatus.Warning,
                    Localization.Loc.T("Enabled, but the CPU has no SLAT", "Đã bật, nhưng CPU không có SLAT") + cpu, impact,
                    Localization.Loc.T("Installation still works but VMs will be slow; a newer CPU is recommended.",
                        "Vẫn cài được nhưng máy ảo sẽ chậm; nên dùng CPU đời mới hơn."));

            return new CheckResult("vtx", title, CheckStatus.Pass, Localization.Loc.T("Enabled", "Đã bật") + cpu, impact, null);
        }

        /// <summary>
        /// Three-way mapping of a nullable bool: true warns with the bcdedit steps, false passes,
        /// null is Info.
        /// </summary>
        internal static CheckResult HyperV(SystemSnapshot s)
        {
            string impact = Localization.Loc.T("When the Windows hypervisor is running (Hyper-V, Memory Integrity/VBS, WSL2, Windows Sandbox, Virtual "
                + "Machine Platform), it owns VT-x; RENBENEXBoxPlus must go through the Windows Hypervisor Platform API (NEM): noticeably "
                + "slower (green turtle icon) and some guests are less stable.",
                "Khi Windows hypervisor chạy (Hyper-V, Memory Integrity/VBS, WSL2, Windows Sandbox, Virtual Machine Platform), nó chiếm "
                + "VT-x; RENBENEXBoxPlus phải chạy qua Windows Hypervisor Platform API (NEM): chậm hơn đáng kể (biểu tượng rùa xanh) và một "
                + "số guest kém ổn định.");

            // The fix lists the command that turns the hypervisor back on (hypervisorlaunchtype
            // auto), so the change can be reversed.
            if (s.HyperVRunning == true)
                return new CheckResult("hyperv", "Windows hypervisor (Hyper-V / VBS / WSL2)", CheckStatus.Warning, Localization.Loc.T("Running", "Đang chạy"), impact,
                    Localization.Loc.T("Turn off Memory Integrity, then run (as Administrator): bcdedit /set hypervisorlaunchtype off → restart. "
                        + "Or remove Hyper-V, Windows Sandbox and Virtual Machine Platform in \"Turn Windows features on or off\". "
                        + "To turn it back on: bcdedit /set hypervisorlaunchtype auto.",
                        "Tắt Memory Integrity, rồi chạy (Administrator): bcdedit /set hypervisorlaunchtype off → khởi động lại. "
                        + "Hoặc gỡ Hyper-V, Windows Sandbox, Virtual Machine Platform trong \"Turn Windows features on or off\". "
                        + "Bật lại: bcdedit /set hypervisorlaunchtype auto."));

            if (s.HyperVRunning == false)
                return new CheckResult("hyperv", "Windows hypervisor (Hyper-V / VBS / WSL2)", CheckStatus.Pass, Localization.Loc.T("Not running", "Không chạy"), impact, null);

            return new CheckResult("hyperv", "Windows hypervisor (Hyper-V / VBS / WSL2)", CheckStatus.Info, Unknown, impact, null);
        }

        /// <summary>
        /// Thresholds are half a gibibyte below 4 and 8: below 3.5 GiB fails, below 7.5 GiB warns,
        /// otherwise it passes.
        /// </summary>
        internal static CheckResult Memory(SystemSnapshot s)
        {
            string impact = Localization.Loc.T("The Windows host and each Windows VM each need 2–4 GB of RAM.",
                "Host Windows và mỗi máy ảo Windows cần riêng 2–4 GB RAM.");
            // Formatted before the zero check. It uses at most one decimal, so 3758096384 bytes
            // shows as "3.5 GB" and 16 GiB as "16 GB".
            var detail = string.Format("{0:0.#} GB", s.TotalRamBytes / (double)GiB);

            // Zero is taken as "not read" and gives Info. This check must come before the
            // thresholds, or zero would be caught as a Fail.
            if (s.TotalRamBytes == 0)
                return new CheckResult("ram", "RAM", CheckStatus.Info, Unknown, impact, null);
            // The threshold is 3758096384 bytes. A machine reporting 3.75 GiB passes this test and
            // gets the Warning below.
            if (s.TotalRamBytes < 3 * GiB + GiB / 2) // < 3.5 GB
                return new CheckResult("ram", "RAM", CheckStatus.Fail, detail, impact,
                    Localization.Loc.T("At least 4 GB is required, 8 GB or more recommended.", "Cần tối thiểu 4 GB, khuyến nghị 8 GB trở lên."));
            // The threshold is 8053063680 bytes. A reported 7.8 GiB passes, while exactly 4 GiB
            // gets a Warning.
            if (s.TotalRamBytes < 7 * GiB + GiB / 2) // < 7.5 GB
                return new CheckResult("ram", "RAM", CheckStatus.Warning, detail, impact,
                    Localization.Loc.T("Only one small VM can run; 8 GB or more recommended.", "Chỉ chạy được 1 máy ảo nhỏ; khuyến nghị 8 GB trở lên."));
            return new CheckResult("ram", "RAM", CheckStatus.Pass, detail, impact, null);
        }

        /// <summary>
        /// Checks free space on the system drive: below 2 GiB fails, below 20 GiB warns, otherwise
        /// it passes. A null reading gives Info.
        /// </summary>
        internal static CheckResult Disk(SystemSnapshot s)
        {
            // The drive name is put into the title before the null check, so even the unknown
            // result names the drive.
            var title = Localization.Loc.T("Free space on " + s.SystemDrive, "Dung lượng trống ổ " + s.SystemDrive);
            var impact = Localization.Loc.T("The installer needs about 1 GB; each Windows VM needs another 20–40 GB for its virtual disk.",
                "Bộ cài cần khoảng 1 GB; mỗi máy ảo Windows cần thêm 20–40 GB cho ổ đĩa ảo.");
            if (s.SystemDriveFreeBytes == null)
                return new CheckResult("disk", title, CheckStatus.Info, Unknown, impact, null);

            var free = s.SystemDriveFreeBytes.Value;
            string detail = string.Format("{0:0.#} GB", free / (double)GiB);
            // For example, 10 GiB free is above the Fail limit but below 20 GiB, so it gives a
            // Warning with the detail "10 GB".
            if (free < 2 * GiB)
                return new CheckResult("disk", title, CheckStatus.Fail, detail, impact,
                    Localization.Loc.T("Free up at least 2 GB on the system drive.", "Giải phóng ít nhất 2 GB trên ổ hệ thống."));
            if (free < 20 * GiB)
                return new CheckResult("disk", title, CheckStatus.Warning, detail, impact,
                    Localization.Loc.T("Installation works, but keep VMs on another drive with plenty of free space.",
                        "Cài được, nhưng nên để máy ảo ở ổ khác còn nhiều chỗ trống."));
            return new CheckResult("disk", title, CheckStatus.Pass, detail, impact, null);
        }

        /// <summary>
        /// Reads two fields together: BitLocker protection and Secure Boot. The outcome depends on
        /// both, so it must stay consistent with the SecureBoot check, whose fix step 1 points
        /// here.
        /// </summary>
        internal static CheckResult BitLocker(SystemSnapshot s)
        {
            // As in Disk, the drive name is in the title for every outcome.
            var title = Localization.Loc.T("BitLocker on " + s.SystemDrive, "BitLocker ổ " + s.SystemDrive);
            var impact = Localization.Loc.T("Changing the Secure Boot configuration changes the boot measurements (TPM PCR7) ⇒ BitLocker asks for the 48-digit "
                + "recovery key on the next boot. Without the key you lose access to your data.",
                "Đổi cấu hình Secure Boot làm thay đổi phép đo khởi động (TPM PCR7) ⇒ BitLocker đòi recovery key 48 số ở lần khởi động sau. "
                + "Không có key thì mất quyền truy cập dữ liệu.");
            // Only the values 1 and 3 count as active protection. This line runs before the null
            // check, and with a null value both comparisons are false, which causes no harm
            // because the null case returns right after.
            bool protectionEnabled = s.BitLockerProtection == 1 || s.BitLockerProtection == 3;

            // A null reading gives Info. Any non-null value other than 1 or 3 passes as off or
            // suspended.
            if (s.BitLockerProtection == null)
                return new CheckResult("bitlocker", title, CheckStatus.Info, Unknown, impact, null);

            if (!protectionEnabled)
                return new CheckResult("bitlocker", title, CheckStatus.Pass,
                    Localization.Loc.T("Off or suspended", "Tắt hoặc đang tạm dừng"), impact, null);

            // The Warning with preparation steps appears unless Secure Boot is known to be off:
            // an unknown state may still be on, and the key is lost data if it is.
            if (s.SecureBootEnabled != false)
                return new CheckResult("bitlocker", title, CheckStatus.Warning,
                    Localization.Loc.T("On — prepare before turning off Secure Boot", "Đang bật — cần chuẩn bị trước khi tắt Secure Boot"),
                    impact,
                    Localization.Loc.T(
                        "1) Save the recovery key: https://aka.ms/myrecoverykey or (as Administrator) manage-bde -protectors -get " + s.SystemDrive + "\n"
                        + "2) Suspend for one boot: manage-bde -protectors -disable " + s.SystemDrive + " -RebootCount 1\n"
                        + "3) Only then enter UEFI and turn off Secure Boot.",
                        "1) Lưu recovery key: https://aka.ms/myrecoverykey hoặc (Administrator) manage-bde -protectors -get " + s.SystemDrive + "\n"
                        + "2) Tạm dừng cho 1 lần khởi động: manage-bde -protectors -disable " + s.SystemDrive + " -RebootCount 1\n"
                        + "3) Sau đó mới vào UEFI tắt Secure Boot."));

            // Reached only when protection is active and Secure Boot reads exactly false. This is
            // Info, not Pass, because protection is still on even though nothing needs to be done.
            return new CheckResult("bitlocker", title, CheckStatus.Info,
                Localization.Loc.T("On (nothing to do since Secure Boot is already off)", "Đang bật (không cần làm gì vì Secure Boot đã tắt)"), impact, null);
        }

        /// <summary>
        /// Only an explicit false passes. Both true and null give the Warning, so an unreadable
        /// state also asks for a restart.
        /// </summary>
        internal static CheckResult PendingReboot(SystemSnapshot s)
        {
            string title = Localization.Loc.T("Pending restart", "Khởi động lại đang chờ");
            string impact = Localization.Loc.T("Windows Update/boot configuration is waiting for a restart: installing drivers now is error-prone, and changes "
                + "(such as turning off Memory Integrity) are not in effect yet.",
                "Windows Update/cấu hình boot đang chờ khởi động lại: cài driver lúc này dễ lỗi, và thay đổi (như tắt Memory Integrity) chưa có hiệu lực.");
            if (s.PendingReboot == false)
                return new CheckResult("reboot", title, CheckStatus.Pass, Localization.Loc.T("No", "Không"), impact, null);
            return new CheckResult("reboot", title, CheckStatus.Warning, Localization.Loc.T("Yes", "Có"), impact,
                Localization.Loc.T("Restart the computer and run this tool again.", "Khởi động lại máy rồi chạy lại công cụ này."));
        }

        /// <summary>
        /// Never returns Warning or Fail. Not having admin rights is only Info, because the
        /// installer asks for elevation, so this item never changes the verdict.
        /// </summary>
        internal static CheckResult Admin(SystemSnapshot s)
        {
            string title = Localization.Loc.T("Administrator rights", "Quyền Administrator");
            string impact = Localization.Loc.T("Installing kernel drivers requires Administrator rights — the installer will show a UAC prompt. "
                + "Standard accounts need an admin password.",
                "Cài driver kernel cần quyền Administrator — installer sẽ hỏi UAC. Tài khoản thường cần mật khẩu admin.");
            if (!s.IsAdmin)
                return new CheckResult("admin", title, CheckStatus.Info,
                    Localization.Loc.T("No — the installer will show a UAC prompt", "Không — installer sẽ hỏi UAC khi cài"), impact, null);

            return new CheckResult("admin", title, CheckStatus.Pass,
                Localization.Loc.T("Running as Administrator", "Đang chạy với quyền Administrator"), impact, null);
        }

        /// <summary>Short headline for the results header.</summary>
        public static string Headline(OverallVerdict verdict)
        {
            // The default branch covers Blocked and any other enum value, so an unexpected value
            // gets the most cautious headline.
            switch (verdict)
            {
                case OverallVerdict.Ready:             return Localization.Loc.T("This PC is ready for RENBENEXBoxPlus", "Máy đủ điều kiện cài RENBENEXBoxPlus");
                case OverallVerdict.ReadyWithWarnings: return Localization.Loc.T("RENBENEXBoxPlus can be installed, with some caveats", "Có thể cài RENBENEXBoxPlus, nhưng cần lưu ý");
                default:                               return Localization.Loc.T("RENBENEXBoxPlus cannot be installed on this PC yet", "Chưa thể cài RENBENEXBoxPlus trên máy này");
            }
        }

        /// <summary>Short sub-headline paired with <see cref="Headline"/>.</summary>
        public static string SubHeadline(OverallVerdict verdict)
        {
            // Same case layout as Headline, so the paired texts always describe the same verdict.
            // The yellow and red wording refers to the Warning and Fail items.
            switch (verdict)
            {
                case OverallVerdict.Ready:             return Localization.Loc.T("Windows will load the RENBENEXBoxPlus host drivers normally.", "Driver host của RENBENEXBoxPlus sẽ được Windows nạp bình thường.");
                case OverallVerdict.ReadyWithWarnings: return Localization.Loc.T("The drivers can load, but some items may slow things down or cause errors. See the yellow items.", "Driver nạp được, nhưng có mục có thể làm chậm hoặc gây lỗi. Xem các mục màu vàng.");
                default:                               return Localization.Loc.T("Windows will block the drivers or a required condition is missing. Fix the red items and check again.", "Windows sẽ chặn driver hoặc thiếu điều kiện bắt buộc. Xử lý các mục màu đỏ rồi kiểm tra lại.");
            }
        }

        /// <summary>
        /// Unlike Headline and SubHeadline, there is no catch-all text here. A CheckStatus value
        /// outside the four named ones throws ArgumentOutOfRangeException.
        /// </summary>
        internal static string StatusLabel(CheckStatus status)
        {
            switch (status)
            {
                case CheckStatus.Pass:    return Localization.Loc.T("PASS", "ĐẠT");
                case CheckStatus.Info:    return Localization.Loc.T("INFO", "THÔNG TIN");
                case CheckStatus.Warning: return Localization.Loc.T("WARNING", "LƯU Ý");
                case CheckStatus.Fail:    return Localization.Loc.T("FAIL", "KHÔNG ĐẠT");
                default: throw new ArgumentOutOfRangeException(nameof(status));
            }
        }
    }
}
