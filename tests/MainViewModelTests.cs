using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PreInstallChecker.Checks;
using PreInstallChecker.Localization;
using PreInstallChecker.Views;
using Xunit;

// Loc.Current is one value for the whole process, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PreInstallChecker.Tests
{
    public class MainViewModelTests
    {
        [Fact]
        public async Task CheckThisPcShowsSixteenResultsWorstFirst()
        {
            var vm = new MainViewModel();

            await vm.RunAsync();

            Assert.Equal(16, vm.Results.Count);
            // Worst first relies on CheckStatus numeric order putting the worst status highest.
            Assert.Equal(vm.Results.OrderByDescending(r => r.Status).Select(r => r.Status), vm.Results.Select(r => r.Status));
            Assert.Equal(CheckEvaluator.Verdict(vm.Results), vm.Verdict);
            Assert.Equal(CheckEvaluator.Headline(vm.Verdict), vm.Headline);
            Assert.False(vm.IsBusy);
        }

        /// <summary>
        /// Changing language must re-render the stored results, not rerun the probe.
        /// </summary>
        [Fact]
        public async Task SwitchLanguageTranslatesWithoutProbingAgain()
        {
            var vm = new MainViewModel();
            await vm.RunAsync();
            var englishHeadline = vm.Headline;
            var raised = new List<string?>();
            vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
            // Loc.Current is process-wide, so the finally block restores English for later tests.
            try
            {
                // Index 1 selects Vietnamese.
                vm.LanguageIndex = 1;
                Assert.Equal("Cách khắc phục", vm.S.FixHeader);
                Assert.NotEqual(englishHeadline, vm.Headline);
                Assert.Contains(vm.Results, r => r.Title == "Phiên bản Windows");

                vm.LanguageIndex = 0;
                Assert.Equal("How to fix", vm.S.FixHeader);
                Assert.Equal(englishHeadline, vm.Headline);
                Assert.Contains(vm.Results, r => r.Title == "Windows version");
                // No IsBusy change shows that RunAsync was not called again.
                Assert.DoesNotContain(nameof(MainViewModel.IsBusy), raised);
            }
            finally
            {
                Loc.Current = AppLanguage.English;
            }
        }

        [Fact]
        public async Task CopyReportHoldsHeadlineAndEveryResultInTheSelectedLanguage()
        {
            var vm = new MainViewModel();
            await vm.RunAsync();
            try
            {
                // After the loop this holds the last language's report, which is Vietnamese.
                var report = "";
                foreach (var language in new[] { AppLanguage.English, AppLanguage.Vietnamese })
                {
                    vm.Language = language;
                    report = vm.BuildReport();
                    Assert.StartsWith(vm.S.WindowTitle, report);
                    Assert.Contains(vm.Headline, report);
                    // Each result appears as "[status label] Title: Detail" in the current
                    // language.
                    foreach (var r in vm.Results)
                        Assert.Contains($"[{CheckEvaluator.StatusLabel(r.Status)}] {r.Title}: {r.Detail}", report);
                }
                Assert.Contains("] Phiên bản Windows: ", report);
            }
            finally
            {
                Loc.Current = AppLanguage.English;
            }
        }
    }
}
