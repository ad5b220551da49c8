/*
 * Result of planning staging: whether it can go ahead, with status and reason, required bytes
 * against available bytes, the source partition and proposed root, the planned files and actions,
 * and warnings. DryRunOnly starts true and CanPrepare starts false.
 */
using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallStagingPlan
{
    public bool DryRunOnly { get; set; } = true;
    public bool CanPrepare { get; set; }
    public string Status { get; set; } = "";
    public string Reason { get; set; } = "";
    public long RequiredBytes { get; set; }
    public long AvailableBytes { get; set; }
    public ReinstallPartitionInfo? SourcePartition { get; set; }
    public string ProposedRoot { get; set; } = "";
    public CleanReinstallNetworkDriverSafetyPack NetworkDriverSafetyPack { get; set; } = new();
    public List<CleanReinstallStagingFile> Files { get; set; } = [];
    public List<string> PlannedActions { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
}
