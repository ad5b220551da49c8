namespace WinOptimizer.Core.Models.Reinstall;

/// <summary>
/// One ordered step of an install plan. Steps are described, not run, while the plan is a draft.
/// </summary>
public class CleanReinstallPlanStep
{
    public int Order { get; set; }
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public string Description { get; set; } = "";
    public bool IsDestructive { get; set; }
    public bool RequiresWinPe { get; set; }
}
