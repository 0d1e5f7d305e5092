/*
 * Holds the window's bindable state. RunAsync collects a SystemSnapshot on a thread-pool thread,
 * and Apply passes it through CheckEvaluator to get sorted results and an overall verdict. The
 * last snapshot is kept so that a language change can re-evaluate it, because result text is
 * produced in the current language at evaluation time. Headline, SubHeadline, Counts and the two
 * Can flags are computed without backing fields, so RaiseSummary must follow any change they
 * depend on for bindings to refresh.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using PreInstallChecker.Checks;
using PreInstallChecker.Localization;

namespace PreInstallChecker.Views
{
    public sealed class MainViewModel : INotifyPropertyChanged
    {
        private bool _isBusy;
        private IReadOnlyList<CheckResult> _results = Array.Empty<CheckResult>();
        private OverallVerdict _verdict;
        /// <summary>
        /// Null until the first collection completes; while it is null both Can flags read false.
        /// </summary>
        private SystemSnapshot? _snapshot;
        private DateTime _checkedAt;
        private UiStrings _s = new();

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>All display text; swapped for another language in one step.</summary>
        public UiStrings S
        {
            get => _s;
            private set => Set(ref _s, value);
        }

        public AppLanguage Language
        {
            get => Loc.Current;
            set
            {
                // Returning early skips rebuilding strings and re-evaluating when the selector
                // sets the language it already has.
                if (Loc.Current == value) return;
                Loc.Current = value;
                // A new instance is required because each UiStrings captures its text once; being
                // a new reference, it always passes Set's equality check and raises S changed.
                S = new UiStrings();
                // Verdict lines are built inside CheckEvaluator, so re-evaluate to re-translate them.
                if (_snapshot is not null && !IsBusy) Apply(_snapshot);
                OnPropertyChanged(nameof(Language));
                OnPropertyChanged(nameof(LanguageIndex));
                // The summary texts call Loc.T on every read, so a change notification is enough
                // to re-translate them.
                RaiseSummary();
            }
        }

        /// <summary>Language as an index, for the language selector.</summary>
        public int LanguageIndex
        {
            get => (int)Language;
            // There is no range check: an index other than 0 or 1 becomes an undefined enum value,
            // which Loc.T treats as English.
            set => Language = (AppLanguage)value;
        }

        public bool IsBusy
        {
            get => _isBusy;
            private set => Set(ref _isBusy, value);
        }

        public IReadOnlyList<CheckResult> Results
        {
            get => _results;
            private set => Set(ref _results, value);
        }

        public OverallVerdict Verdict
        {
            get => _verdict;
            private set => Set(ref _verdict, value);
        }

        public string Headline => IsBusy
            ? Loc.T("Checking this PC…", "Đang kiểm tra máy…")
            : CheckEvaluator.Headline(Verdict);

        public string SubHeadline => IsBusy
            ? Loc.T("Reading Secure Boot, Code Integrity, CPU and system configuration.",
                    "Đọc cấu hình Secure Boot, Code Integrity, CPU và hệ thống.")
            : CheckEvaluator.SubHeadline(Verdict);

        public string Counts => IsBusy ? "" : Loc.T(
            $"{Count(CheckStatus.Fail)} failed · {Count(CheckStatus.Warning)} warnings · {Count(CheckStatus.Pass)} passed",
            $"{Count(CheckStatus.Fail)} không đạt · {Count(CheckStatus.Warning)} lưu ý · {Count(CheckStatus.Pass)} đạt");

        /// <summary>
        /// True only when the snapshot reports a non-elevated process and BlockedDriverEvents is
        /// null; an admin snapshot or a non-null event list hides the relaunch option.
        /// </summary>
        public bool CanElevateForMoreChecks =>
            _snapshot is { IsAdmin: false, BlockedDriverEvents: null };

        /// <summary>
        /// Offered only while the snapshot reports Secure Boot on and UEFI firmware.
        /// </summary>
        public bool CanRebootToFirmware =>
            _snapshot is { SecureBootEnabled: true, Firmware: FirmwareKind.Uefi };

        public async Task RunAsync()
        {
            IsBusy = true;
            RaiseSummary();

            try
            {
                // Collect runs off the UI thread; the await resumes on the calling context, so the
                // property changes below are raised there.
                var snapshot = await Task.Run(SystemProbe.Collect);
                _snapshot = snapshot;
                _checkedAt = DateTime.Now;
                Apply(snapshot);
            }
            finally
            {
                // Runs even if Collect throws, so the busy state always clears; the exception
                // still reaches the caller and the previous results and verdict stay in place.
                IsBusy = false;
                RaiseSummary();
            }
        }

        private void Apply(SystemSnapshot snapshot)
        {
            var results = CheckEvaluator.Evaluate(snapshot);
            Verdict = CheckEvaluator.Verdict(results);
            // Worst first, so the blocker is the first thing the user sees.
            Results = results.OrderByDescending(r => r.Status).ToList();
        }

        public string BuildReport() => ReportFormatter.Format(Results, Verdict, _checkedAt);

        private int Count(CheckStatus status) => Results.Count(r => r.Status == status);

        private void RaiseSummary()
        {
            OnPropertyChanged(nameof(Headline));
            OnPropertyChanged(nameof(SubHeadline));
            OnPropertyChanged(nameof(Counts));
            OnPropertyChanged(nameof(CanElevateForMoreChecks));
            OnPropertyChanged(nameof(CanRebootToFirmware));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            // The default comparer compares lists by reference, so each new Results list notifies
            // even when its contents are equal.
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(name);
        }

        private void OnPropertyChanged(string? name) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
