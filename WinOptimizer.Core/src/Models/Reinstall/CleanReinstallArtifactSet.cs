/*
 * Records where one generated set of reinstall artifacts was written: a root directory, a path for
 * each known artifact, a list of files and a validation result. Every path defaults to an empty
 * string, so an artifact that was never set reads as "" and not as null.
 */
using System;
using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallArtifactSet
{
    public string RootDirectory { get; set; } = "";
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Starts true, so a new set counts as a draft until a caller clears it.
    /// </summary>
    public bool IsDraftOnly { get; set; } = true;
    public string InstallPlanPath { get; set; } = "";
    public string UnattendPath { get; set; } = "";
    public string OobeXmlPath { get; set; } = "";
    public string SetupCompletePath { get; set; } = "";
    public string FirstLogonTaskPath { get; set; } = "";
    public string PostInstallLauncherPath { get; set; } = "";
    public string PostInstallLauncherVbsPath { get; set; } = "";
    public string NetworkDriverRestorePath { get; set; } = "";
    public string ManifestPath { get; set; } = "";
    public string ManifestHashPath { get; set; } = "";
    public string SummaryPath { get; set; } = "";
    public string ReadmePath { get; set; } = "";
    public List<CleanReinstallArtifactFile> Files { get; set; } = [];
    public CleanReinstallValidationResult Validation { get; set; } = new();
}
