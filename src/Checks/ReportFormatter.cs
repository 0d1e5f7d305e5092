using System;
using System.Collections.Generic;
using System.Text;
using PreInstallChecker.Localization;

namespace PreInstallChecker.Checks
{
    /// <summary>Plain text for the user to paste into a message to RENBENEX support.</summary>
    public static class ReportFormatter
    {
        /// <summary>Written in the language selected at the time of the call.</summary>
        public static string Format(IReadOnlyList<CheckResult> results, OverallVerdict verdict, DateTime checkedAt)
        {
            var report = new StringBuilder();
            report.AppendLine(new UiStrings().WindowTitle + " — " + checkedAt.ToString("yyyy-MM-dd HH:mm:ss"));
            report.AppendLine(CheckEvaluator.Headline(verdict));
            report.AppendLine();
            foreach (var r in results)
            {
                // The lines of a multi-line detail (the blocked-driver events) are indented so they
                // stay visibly under their result.
                report.AppendLine(string.Format("[{0}] {1}: {2}", CheckEvaluator.StatusLabel(r.Status), r.Title,
                    r.Detail.Replace("\n", "\n    ")));
            }
            return report.ToString();
        }
    }
}
