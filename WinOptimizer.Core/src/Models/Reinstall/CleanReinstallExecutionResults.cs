namespace WinOptimizer.Core.Models.Reinstall;

/// <summary>
/// Result slot of the staging stage in the install state. This program carries out no staging, so
/// nothing fills it yet and it holds no members.
/// </summary>
public class CleanReinstallStagingExecutionResult
{
}

/// <summary>
/// Result slot of the boot stage in the install state; like staging, no code here changes the boot
/// configuration, so it holds no members.
/// </summary>
public class CleanReinstallBootExecutionResult
{
}
