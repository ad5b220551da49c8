/*
 * One ordered command of a reinstall command plan; by default it needs WinPE, is not destructive
 * and does not run automatically.
 */
namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallCommand
{
    public int Order { get; set; }
    public string Key { get; set; } = "";
    public string CommandLine { get; set; } = "";
    public string Purpose { get; set; } = "";
    public bool RequiresWinPe { get; set; } = true;
    public bool IsDestructive { get; set; }
    public bool ExecuteByDefault { get; set; }
}
