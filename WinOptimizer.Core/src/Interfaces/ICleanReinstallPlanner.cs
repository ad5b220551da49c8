/*
 * Contract for a clean-reinstall planner. It analyzes the system into a report, builds a draft
 * install plan from that report and the options, writes draft artifacts for a plan, and builds a
 * staging dry run from the report and plan.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WinOptimizer.Core.Models.Reinstall;

namespace WinOptimizer.Core.Interfaces;

public interface ICleanReinstallPlanner
{
    Task<CleanReinstallSystemReport> AnalyzeAsync(
        CleanReinstallOptions options,
        Action<string>? onProgress = null,
        CancellationToken ct = default);

    CleanReinstallInstallPlan BuildDraftPlan(CleanReinstallSystemReport report, CleanReinstallOptions options);

    /// <summary>
    /// Takes only options rather than a report, and returns the draft plan asynchronously with the
    /// same optional progress callback and token.
    /// </summary>
    Task<CleanReinstallInstallPlan> CreateDraftPlanAsync(
        CleanReinstallOptions options,
        Action<string>? onProgress = null,
        CancellationToken ct = default);

    /// <summary>
    /// A null rootDirectory is the default, so callers may leave the target folder to the
    /// implementation.
    /// </summary>
    Task<CleanReinstallArtifactSet> WriteDraftArtifactsAsync(
        CleanReinstallInstallPlan plan,
        string? rootDirectory = null,
        CancellationToken ct = default);

    /// <summary>
    /// Runs synchronously, and every input after the plan is optional with a default of null.
    /// </summary>
    CleanReinstallStagingPlan BuildStagingDryRun(
        CleanReinstallSystemReport report,
        CleanReinstallInstallPlan plan,
        CleanReinstallArtifactSet? artifacts = null,
        WindowsImageManifest? imageManifest = null,
        WindowsImageVerificationResult? imageVerification = null);
}
