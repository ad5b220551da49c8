/*
 * Describes one file to place under the staging root, with a source path or embedded resource
 * name, its relative destination, expected size and SHA-256, and image metadata; a file counts as
 * required unless Required is cleared.
 */
namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallStagingFile
{
    public string SourcePath { get; set; } = "";
    public string EmbeddedResourceName { get; set; } = "";
    public string DestinationRelativePath { get; set; } = "";
    public bool Required { get; set; } = true;
    public bool IsManifestImage { get; set; }
    public long SizeBytes { get; set; }
    public string ExpectedSha256 { get; set; } = "";
    public string ImageId { get; set; } = "";
    public string Role { get; set; } = "";
    public string LanguageTag { get; set; } = "";
    public string PackageType { get; set; } = "";
}
