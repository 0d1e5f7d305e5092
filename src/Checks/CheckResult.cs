namespace PreInstallChecker.Checks
{
    /// <summary>Ordered from best to worst, so sorting by status descending puts the worst first.</summary>
    public enum CheckStatus
    {
        Pass,
        Info,
        Warning,
        Fail
    }

    public enum OverallVerdict
    {
        Ready,
        ReadyWithWarnings,
        Blocked
    }

    /// <summary>One evaluated item; Fix is null when nothing needs doing.</summary>
    public sealed class CheckResult
    {
        public CheckResult(string id, string title, CheckStatus status, string detail, string impact, string? fix)
        {
            Id = id;
            Title = title;
            Status = status;
            Detail = detail;
            Impact = impact;
            Fix = fix;
        }

        public string Id { get; }

        public string Title { get; }

        public CheckStatus Status { get; }

        public string Detail { get; }

        public string Impact { get; }

        public string? Fix { get; }
    }
}
