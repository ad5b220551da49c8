/*
 * Snapshot of the current machine for reinstall checks: OS and hardware details, firmware and
 * security state, partitions, network adapters and a list of issues. Readiness and
 * CanCreateStagingFromTarget are computed from the stored values on every read, so they follow any
 * later change to Issues or the partitions.
 */
using WinOptimizer.Core.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallSystemReport
{
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string MachineName { get; set; } = Environment.MachineName;
    public string WindowsCaption { get; set; } = "";
    public string WindowsVersion { get; set; } = "";
    public string WindowsBuild { get; set; } = "";
    public string WindowsEdition { get; set; } = "";
    public string OperatingSystemArchitecture { get; set; } = "";
    public string WindowsDirectory { get; set; } = "";
    public string SystemDriveLetter { get; set; } = "";
    public string ProcessorName { get; set; } = "";
    public string ComputerManufacturer { get; set; } = "";
    public string ComputerModel { get; set; } = "";
    public string ProcessorArchitecture { get; set; } = "";
    public bool Is64BitOperatingSystem { get; set; }
    public int ProcessorAddressWidth { get; set; }
    public int ProcessorDataWidth { get; set; }
    public bool Is64BitProcessorCapable { get; set; }
    public FirmwareMode FirmwareMode { get; set; }
    public bool? SecureBootEnabled { get; set; }
    public string BitLockerProtectionStatus { get; set; } = "Unknown";
    /// <summary>
    /// Defaults to 0 here, unlike the 25 GiB default in CleanReinstallOptions, so it has to be set
    /// before the staging check means anything.
    /// </summary>
    public long RequiredStagingBytes { get; set; }
    /// <summary>
    /// Default reserve of 10 GiB, 10,737,418,240 bytes, that must stay free after staging.
    /// </summary>
    public long EstimatedMinimumFreeBytesAfterStaging { get; set; } = 10L * 1024 * 1024 * 1024;
    public List<ReinstallPartitionInfo> Partitions { get; set; } = [];
    public ReinstallPartitionInfo? TargetWindowsPartition { get; set; }
    public ReinstallPartitionInfo? StagingSourcePartition { get; set; }
    public List<CleanReinstallNetworkAdapterInfo> NetworkAdapters { get; set; } = [];
    public CleanReinstallNetworkDriverSafetyPack NetworkDriverSafetyPack { get; set; } = new();
    public List<CleanReinstallIssue> Issues { get; set; } = [];

    public CleanReinstallReadiness Readiness
    {
        get
        {
            // Blockers are checked first, so one blocker gives Blocked even when warnings exist;
            // an empty Issues list gives Ready.
            if (Issues.Any(issue => issue.Severity == CleanReinstallIssueSeverity.Blocker))
            {
                return CleanReinstallReadiness.Blocked;
            }

            if (Issues.Any(issue => issue.Severity == CleanReinstallIssueSeverity.Warning))
            {
                return CleanReinstallReadiness.NeedsAttention;
            }

            return CleanReinstallReadiness.Ready;
        }
    }

    /// <summary>
    /// Example: with 25 GiB required and the 10 GiB reserve, the target needs at least 35 GiB free,
    /// 37,580,963,840 bytes; a null target gives false.
    /// </summary>
    public bool CanCreateStagingFromTarget =>
        TargetWindowsPartition is not null
        && TargetWindowsPartition.FreeBytes >= RequiredStagingBytes + EstimatedMinimumFreeBytesAfterStaging;
}
