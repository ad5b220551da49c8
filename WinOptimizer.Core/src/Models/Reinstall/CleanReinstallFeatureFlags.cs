/*
 * Feature switches for the clean reinstall flow, plus derived gates that combine them. Each
 * mutating gate needs the main flow flag and DestructiveActionConfirmed, and the gates build on
 * one another: network driver export needs staging, reboot needs boot mutation, and the
 * install-only MVP needs staging, boot and reboot together.
 */
namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallFeatureFlags
{
    public bool EnableCleanReinstallFlow { get; set; } = true;
    public bool EnableCleanReinstallStaging { get; set; }
    public bool EnableCleanReinstallBoot { get; set; }
    public bool EnableCleanReinstallReboot { get; set; }
    public bool EnableNetworkDriverExport { get; set; }
    public bool EnableWindowsImageDownload { get; set; }
    public bool EnableAutoStartCleanReinstall { get; set; }
    public bool EnableInstallOnlyMvp { get; set; } = true;
    public bool DestructiveActionConfirmed { get; set; }
    public string AutoLanguage { get; set; } = "";

    public bool AllowsStagingMutation =>
        EnableCleanReinstallFlow
        && EnableCleanReinstallStaging
        && DestructiveActionConfirmed;

    public bool AllowsNetworkDriverExport =>
        AllowsStagingMutation
        && EnableNetworkDriverExport;

    public bool AllowsBootMutation =>
        EnableCleanReinstallFlow
        && EnableCleanReinstallBoot
        && DestructiveActionConfirmed;

    public bool AllowsReboot =>
        AllowsBootMutation
        && EnableCleanReinstallReboot;

    /// <summary>
    /// Example: with the flow, staging, boot, reboot, MVP and confirmation flags all true this is
    /// true, and clearing only EnableCleanReinstallReboot makes it false.
    /// </summary>
    public bool AllowsInstallOnlyMvp =>
        AllowsStagingMutation
        && AllowsBootMutation
        && AllowsReboot
        && EnableInstallOnlyMvp;
}
