using System.Collections.Generic;
using WinOptimizer.Core.Enums;

namespace WinOptimizer.Core.Models.Reinstall;

/// <summary>
/// One file of a Windows image set. An edition's files are those whose ImageId matches the
/// edition's ImageId.
/// </summary>
public class WindowsImageFile
{
    public string Id { get; set; } = "";
    public string ImageId { get; set; } = "";
    public WindowsImageFileRole Role { get; set; }
    public string FileName { get; set; } = "";
    public string RelativePath { get; set; } = "";
    public string Uri { get; set; } = "";
    public string Sha256 { get; set; } = "";
    public long SizeBytes { get; set; }
    public bool Required { get; set; } = true;
}

/// <summary>
/// Per-file state of the local download folder against a manifest.
/// </summary>
public class WindowsImageVerificationResult
{
    public string DownloadRoot { get; set; } = "";
    public List<WindowsImageFileStatus> Files { get; set; } = [];
}
