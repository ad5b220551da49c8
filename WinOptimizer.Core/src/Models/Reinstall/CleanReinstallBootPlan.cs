/*
 * Holds a planned one-time boot into a staged WinPE image: status and reason, staging paths, the
 * commands to run, the commands that undo them, and warnings. The defaults describe a dry-run plan
 * that needs admin rights, changes boot configuration and reboots.
 */
using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallBootPlan
{
    public string OperationId { get; set; } = "";
    public string Status { get; set; } = "";
    public string Reason { get; set; } = "";
    public bool DryRunOnly { get; set; } = true;
    public bool CanPlanOneTimeBoot { get; set; }
    public bool ExecuteByDefault { get; set; }
    public string EntryName { get; set; } = "WinFlow Clean Reinstall WinPE";
    public string StagingDriveHint { get; set; } = "";
    public string StagingRootPath { get; set; } = "";
    public string BootWimPath { get; set; } = "";
    public string BootSdiPath { get; set; } = "";
    /// <summary>
    /// The default path starts at a drive root and carries no drive letter.
    /// </summary>
    public string BootLoaderPath { get; set; } = "\\Windows\\System32\\Boot\\winload.efi";
    public string CapturedGuidVariable { get; set; } = "{winflow-winpe-guid}";
    public bool RequiresAdmin { get; set; } = true;
    public bool MutatesBootConfiguration { get; set; } = true;
    public bool RebootsMachine { get; set; } = true;
    public List<CleanReinstallBootCommand> Commands { get; set; } = [];
    /// <summary>
    /// Listed apart from Commands, using the same command type with its own order and flags.
    /// </summary>
    public List<CleanReinstallBootCommand> RollbackCommands { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
}
