/*
 * Holds one clean reinstall plan: a fresh operation id and creation time, whether it can run and
 * why not, counts of issues by severity, the chosen partitions, options, network driver pack,
 * safety checks, steps and issues.
 */
using WinOptimizer.Core.Enums;
using System;
using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallInstallPlan
{
    public string PlanVersion { get; set; } = "0.2-draft";
    /// <summary>
    /// Each new plan gets a 32-digit hexadecimal id with no hyphens, from the "N" format.
    /// </summary>
    public string OperationId { get; set; } = Guid.NewGuid().ToString("N");
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public bool IsExecutable { get; set; }
    /// <summary>
    /// The counts are stored values and are not derived from Issues.
    /// </summary>
    public int BlockerCount { get; set; }
    public int WarningCount { get; set; }
    public int InfoCount { get; set; }
    public string NonExecutableReason { get; set; } = "";
    public string HumanSummary { get; set; } = "";
    public FirmwareMode FirmwareMode { get; set; }
    public CleanReinstallOptions Options { get; set; } = new();
    public ReinstallPartitionInfo? TargetWindowsPartition { get; set; }
    public ReinstallPartitionInfo? BootSystemPartition { get; set; }
    public ReinstallPartitionInfo? StagingSourcePartition { get; set; }
    public CleanReinstallNetworkDriverSafetyPack NetworkDriverSafetyPack { get; set; } = new();
    public List<string> SafetyChecks { get; set; } = [];
    public List<CleanReinstallPlanStep> Steps { get; set; } = [];
    public List<CleanReinstallIssue> Issues { get; set; } = [];
}
