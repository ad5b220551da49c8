namespace WinOptimizer.Core.Models.Reinstall;

/// <summary>
/// One generated artifact, listed with its hash so the set can be checked after it is written.
/// </summary>
public class CleanReinstallArtifactFile
{
    public string Key { get; set; } = "";
    public string RelativePath { get; set; } = "";
    public string FullPath { get; set; } = "";
    public long SizeBytes { get; set; }
    public string Sha256 { get; set; } = "";
}
