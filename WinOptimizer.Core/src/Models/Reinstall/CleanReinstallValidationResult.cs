using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

/// <summary>
/// Outcome of checking generated files; valid only while no error has been recorded.
/// </summary>
public class CleanReinstallValidationResult
{
    public List<string> Errors { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
    public bool IsValid => Errors.Count == 0;
}
