/*
 * Caller switches for running a boot plan; every switch starts off except RollbackOnFailure, which
 * starts on.
 */
namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallBootExecutionOptions
{
    public bool EnableCleanReinstallBoot { get; set; }
    public bool EnableReboot { get; set; }
    public bool DestructiveActionConfirmed { get; set; }
    public bool RollbackOnFailure { get; set; } = true;
}
