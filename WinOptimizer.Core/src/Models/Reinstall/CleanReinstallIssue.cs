/*
 * One finding from a reinstall check, with severity, code, message and recommendation. The three
 * factory methods differ only in the severity they set, and BlocksInstall is true only for
 * Blocker, so Warning and Info never block.
 */
using WinOptimizer.Core.Enums;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallIssue
{
    public CleanReinstallIssueSeverity Severity { get; set; }
    public string Code { get; set; } = "";
    public string Message { get; set; } = "";
    public string Recommendation { get; set; } = "";

    /// <summary>
    /// Read from Severity on every access, so a later change to Severity changes it too.
    /// </summary>
    public bool BlocksInstall => Severity == CleanReinstallIssueSeverity.Blocker;

    /// <summary>
    /// When recommendation is omitted it defaults to an empty string, as in the other two
    /// factories.
    /// </summary>
    public static CleanReinstallIssue Info(string code, string message, string recommendation = "")
    {
        return new CleanReinstallIssue
        {
            Severity = CleanReinstallIssueSeverity.Info,
            Code = code,
            Message = message,
            Recommendation = recommendation
        };
    }

    public static CleanReinstallIssue Warning(string code, string message, string recommendation = "")
    {
        return new CleanReinstallIssue
        {
            Severity = CleanReinstallIssueSeverity.Warning,
            Code = code,
            Message = message,
            Recommendation = recommendation
        };
    }

    public static CleanReinstallIssue Blocker(string code, string message, string recommendation = "")
    {
        return new CleanReinstallIssue
        {
            Severity = CleanReinstallIssueSeverity.Blocker,
            Code = code,
            Message = message,
            Recommendation = recommendation
        };
    }
}
