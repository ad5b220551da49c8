/*
 * Caller switches for running staging; every boolean starts false, and OverrideStagingRoot and
 * WinPePackage start null.
 */
namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallStagingExecutionOptions
{
    public bool EnableCleanReinstallStaging { get; set; }
    public bool EnableNetworkDriverExport { get; set; }
    public bool EnableInstallOnlyMvp { get; set; }
    public bool EnableStagingPartitionCreation { get; set; }
    public bool DestructiveActionConfirmed { get; set; }
    public string? OverrideStagingRoot { get; set; }
    public WinPePackagePlan? WinPePackage { get; set; }
}
