/*
 * Snapshot of one reinstall operation that ties together the output of each stage: paths for
 * state, history, hashes and artifacts, plus the plan, artifact set, staging plan and result,
 * WinPE package, VM harness, command plan, boot plan and result, and image manifest and
 * verification. Each stage object is nullable, so a stage that was never reached stays null. Paths
 * default to empty strings, and both timestamps take the current UTC time when the object is
 * built.
 */
using System;
using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallInstallState
{
    public string StateVersion { get; set; } = "0.1-draft";
    public string OperationId { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Set at construction like CreatedAtUtc; nothing in this class updates it when other values
    /// change.
    /// </summary>
    public DateTime UpdatedAtUtc { get; set; } = DateTime.UtcNow;
    public bool IsDraftOnly { get; set; } = true;
    /// <summary>
    /// Phase is free text that starts at "draft-prepared"; this class enforces no set of valid
    /// values.
    /// </summary>
    public string Phase { get; set; } = "draft-prepared";
    public bool IsExecutable { get; set; }
    public int BlockerCount { get; set; }
    public int WarningCount { get; set; }
    public int InfoCount { get; set; }
    public string StatePath { get; set; } = "";
    public string HistoryStatePath { get; set; } = "";
    public string StateHashPath { get; set; } = "";
    /// <summary>
    /// Each state file path has a matching hash path, for both the current state and its history
    /// copy.
    /// </summary>
    public string HistoryStateHashPath { get; set; } = "";
    public string DraftArtifactsRoot { get; set; } = "";
    public string PreparedStagingRoot { get; set; } = "";
    public string WinPePackageRoot { get; set; } = "";
    public string VmHarnessRoot { get; set; } = "";
    public string InstallPlanPath { get; set; } = "";
    public string ArtifactManifestPath { get; set; } = "";
    public string ArtifactManifestHashPath { get; set; } = "";
    public string NetworkDriverRestorePath { get; set; } = "";
    public string SummaryPath { get; set; } = "";
    public string WinPeConfigPath { get; set; } = "";
    public string VmHarnessConfigPath { get; set; } = "";
    public List<string> Notes { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
    public CleanReinstallInstallPlan? InstallPlan { get; set; }
    public CleanReinstallArtifactSet? Artifacts { get; set; }
    public CleanReinstallStagingPlan? StagingPlan { get; set; }
    public CleanReinstallStagingExecutionResult? StagingExecution { get; set; }
    public WinPePackagePlan? WinPePackage { get; set; }
    public CleanReinstallVmHarnessPlan? VmHarness { get; set; }
    public CleanReinstallCommandPlan? CommandPlan { get; set; }
    public CleanReinstallBootPlan? BootPlan { get; set; }
    public CleanReinstallBootExecutionResult? BootExecution { get; set; }
    public WindowsImageManifest? WindowsImageManifest { get; set; }
    public WindowsImageVerificationResult? WindowsImageVerification { get; set; }
}
