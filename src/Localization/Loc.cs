/*
 * Provides a two-language text switch in which each piece of UI text is written as an English and
 * Vietnamese pair, and Loc.T picks one based on the process-wide Current language. UiStrings
 * evaluates every pair once in its property initializers, so an instance stays fixed to the
 * language that was current when it was built. Switching language therefore needs a new UiStrings
 * instance.
 */
namespace PreInstallChecker.Localization
{
    public static class Loc
    {
        /// <summary>
        /// Shared static state read by every T call; setting it notifies nothing, so callers must
        /// rebuild or re-raise any text themselves.
        /// </summary>
        public static AppLanguage Current { get; set; }

        /// <summary>
        /// Any value other than Vietnamese, including an out-of-range enum cast, returns the
        /// English text.
        /// </summary>
        public static string T(string en, string vi) => Current == AppLanguage.Vietnamese ? vi : en;
    }

    /// <summary>English comes first, so it is the default and index 0 of the language selector.</summary>
    public enum AppLanguage
    {
        English,
        /// <summary>
        /// Its underlying value 1 is what the view model's LanguageIndex maps to and from.
        /// </summary>
        Vietnamese
    }

    /// <summary>Every piece of text the window shows. Check definitions live in CheckEvaluator.</summary>
    public sealed class UiStrings
    {
        public string WindowTitle { get; } = Loc.T(
            "RENBENEXBoxPlus — Pre-install check",
            "RENBENEXBoxPlus — Kiểm tra trước khi cài");

        public string Intro { get; } = Loc.T(
            "RENBENEXBoxPlus host drivers are not signed by Microsoft, so Windows only loads them when the PC meets a few conditions (most importantly: Secure Boot off). This tool only reads the configuration and does not change anything on the PC.",
            "Driver host của RENBENEXBoxPlus không được Microsoft ký, nên Windows chỉ cho nạp khi máy thoả một số điều kiện (quan trọng nhất: Secure Boot tắt). Công cụ chỉ đọc cấu hình, không thay đổi gì trên máy.");

        public string FixHeader { get; } = Loc.T("How to fix", "Cách khắc phục");

        public string Recheck { get; } = Loc.T("Check again", "Kiểm tra lại");

        public string CopyReport { get; } = Loc.T("Copy report", "Sao chép báo cáo");

        public string RelaunchAsAdmin { get; } = Loc.T("Run again as Administrator", "Chạy lại với quyền Administrator");

        public string RelaunchAsAdminTip { get; } = Loc.T(
            "Needed to read the CodeIntegrity log (drivers previously blocked by Windows)",
            "Cần để đọc log CodeIntegrity (driver từng bị Windows chặn)");

        public string RebootToFirmware { get; } = Loc.T("Restart to UEFI…", "Khởi động vào UEFI…");

        public string RebootToFirmwareTip { get; } = Loc.T(
            "Restart straight into the UEFI settings screen to turn off Secure Boot",
            "Khởi động lại thẳng vào màn hình cài đặt UEFI để tắt Secure Boot");

        public string LanguageTip { get; } = Loc.T("Language", "Ngôn ngữ");
    }
}
