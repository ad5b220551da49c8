/*
 * Groups the commands for applying a Windows image, with defaults of W: for the applied Windows,
 * S: for the EFI partition, UEFI boot files, an image path on X: and image index 6.
 */
using System.Collections.Generic;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallCommandPlan
{
    public bool DryRunOnly { get; set; } = true;
    public string TargetApplyDrive { get; set; } = "W:";
    public string EfiDrive { get; set; } = "S:";
    public string BcdbootFirmware { get; set; } = "UEFI";
    public string ImageFilePath { get; set; } = @"X:\sources\install.wim";
    public int ImageIndex { get; set; } = 6;
    public List<CleanReinstallCommand> Commands { get; set; } = [];
    public List<string> Warnings { get; set; } = [];
}
