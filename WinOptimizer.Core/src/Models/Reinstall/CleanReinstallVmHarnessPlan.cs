/*
 * Describes a generated test harness for a virtual machine: root and subfolder paths, paths to its
 * config, readme, preflight and dry-run scripts, snapshot checklist and log template, plus the
 * generated files and notes. It starts as draft-only, with ContainsDestructiveCommands false.
 */
using System;
using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallVmHarnessPlan
{
    public bool IsDraftOnly { get; set; } = true;
    public bool ContainsDestructiveCommands { get; set; }
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public string HarnessRoot { get; set; } = "";
    public string ScriptsRoot { get; set; } = "";
    public string LogsRoot { get; set; } = "";
    public string ConfigPath { get; set; } = "";
    public string ReadmePath { get; set; } = "";
    public string PreflightScriptPath { get; set; } = "";
    public string DryRunScriptPath { get; set; } = "";
    public string SnapshotChecklistPath { get; set; } = "";
    public string TestLogTemplatePath { get; set; } = "";
    public List<string> GeneratedFiles { get; set; } = [];
    public List<string> Notes { get; set; } = [];
}
