/*
 * Data models for planning a clean Windows reinstall: disk partitions, an image manifest with its
 * source, editions, language packs and per-file download and hash status, and a WinPE package
 * plan. WindowsTargetVersionPolicy holds the only real logic. It reduces the current system's
 * caption, version and build strings to a family name ("7", "8", "8.1", "10" or "11"). It then
 * permits a target only in the same family, or from 10 to 11.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WinOptimizer.Core.Enums;

namespace WinOptimizer.Core.Models.Reinstall;

public class ReinstallPartitionInfo
{
    /// <summary>
    /// Both numbers start at -1, so an entry that was never filled prints as -1 in DisplayName
    /// instead of looking like disk 0.
    /// </summary>
    public int DiskNumber { get; set; } = -1;
    public int PartitionNumber { get; set; } = -1;
    public string UniqueId { get; set; } = "";
    public string VolumeGuid { get; set; } = "";
    public string DriveLetter { get; set; } = "";
    public string FileSystem { get; set; } = "";
    public string Label { get; set; } = "";
    public long SizeBytes { get; set; }
    public long FreeBytes { get; set; }
    public long OffsetBytes { get; set; }
    public string Type { get; set; } = "";
    public string GptType { get; set; } = "";
    public string DiskPartitionStyle { get; set; } = "";
    public string DiskBusType { get; set; } = "";
    public string HealthStatus { get; set; } = "";
    public bool IsBoot { get; set; }
    public bool IsSystem { get; set; }
    public bool IsActive { get; set; }
    public bool HasWindowsFolder { get; set; }
    public ReinstallPartitionRole Role { get; set; } = ReinstallPartitionRole.Unknown;

    public string DisplayName
    {
        get
        {
            // DriveLetter is stored without a colon, and the colon is added here. Example: disk 0,
            // partition 3, letter "C" and label "Windows" give "Disk 0, Partition 3 (C: Windows)".
            // With no letter, a fixed placeholder text stands in, and an empty label adds nothing.
            var letter = string.IsNullOrWhiteSpace(DriveLetter) ? "без букви" : DriveLetter + ":";
            var label = string.IsNullOrWhiteSpace(Label) ? "" : " " + Label;
            return $"Disk {DiskNumber}, Partition {PartitionNumber} ({letter}{label})";
        }
    }
}

public class WindowsImageManifest
{
    public string ManifestVersion { get; set; } = "0.1";
    /// <summary>
    /// Filled from the UTC clock when the object is constructed.
    /// </summary>
    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;
    public bool IsPlaceholder { get; set; }
    public WindowsImageSource Source { get; set; } = new();
    public string ProductName { get; set; } = "Windows";
    public string Version { get; set; } = "";
    public string Build { get; set; } = "";
    public string Architecture { get; set; } = "x64";
    /// <summary>
    /// The list properties start as empty lists rather than null.
    /// </summary>
    public List<string> SupportedWindowsVersions { get; set; } = [];
    public List<string> SupportedArchitectures { get; set; } = [];
    public string DefaultLanguage { get; set; } = "uk-UA";
    public List<string> SupportedLanguages { get; set; } = [];
    public List<WindowsImageEdition> Editions { get; set; } = [];
    public List<WindowsImageFile> Files { get; set; } = [];
    public List<WindowsImageLanguagePack> LanguagePacks { get; set; } = [];
    public string Notes { get; set; } = "";
}

public class WindowsImageSource
{
    public WindowsImageSourceType Type { get; set; } = WindowsImageSourceType.LocalManifest;
    public string Name { get; set; } = "WinFlow Windows Image Source";
    public string ManifestUri { get; set; } = "";
    public string LocalManifestPath { get; set; } = "";
    public string BaseUri { get; set; } = "";
    public bool IsConfigured { get; set; }
    /// <summary>
    /// True only for the two CDN source types; LocalManifest, LocalFile and Unknown give false.
    /// </summary>
    public bool RequiresNetwork => Type is WindowsImageSourceType.VpsCdn or WindowsImageSourceType.MicrosoftCdnAdapter;
}

public class WindowsImageEdition
{
    public string Id { get; set; } = "";
    public int ImageIndex { get; set; }
    public string ImageId { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string Architecture { get; set; } = "x64";
    public string DefaultLanguage { get; set; } = "";
    public string ActivationChannel { get; set; } = "DigitalLicense";
    public bool IsDefault { get; set; }
}

public class WindowsImageLanguagePack
{
    public string ImageId { get; set; } = "";
    public string LanguageTag { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string WindowsVersion { get; set; } = "";
    public string AppliesToBuild { get; set; } = "";
    public string Architecture { get; set; } = "x64";
    public string PackageType { get; set; } = "LanguagePack";
    public string FileName { get; set; } = "";
    public string RelativePath { get; set; } = "";
    public string Uri { get; set; } = "";
    public string Sha256 { get; set; } = "";
    public long SizeBytes { get; set; }
    public bool IsDefault { get; set; }
    public bool IsConfigured { get; set; }
    public string Notes { get; set; } = "";
}

public class WindowsImageFileStatus
{
    public WindowsImageFile File { get; set; } = new();
    public string SourceUri { get; set; } = "";
    public string LocalPath { get; set; } = "";
    public bool Exists { get; set; }
    /// <summary>
    /// Starts true, unlike HashMatches, so the size reads as matching until code sets it false.
    /// </summary>
    public bool SizeMatches { get; set; } = true;
    public bool HashMatches { get; set; }
    public bool NeedsDownload { get; set; }
    public bool Downloaded { get; set; }
    public long ActualSizeBytes { get; set; }
    public string DownloadError { get; set; } = "";
    public string ActualSha256 { get; set; } = "";
}

public static class WindowsTargetVersionPolicy
{
    public const string UnsupportedTransitionCode = "windows_target_transition_not_allowed";

    /// <summary>
    /// Both sides are reduced to family strings before comparison. An unrecognised current family
    /// maps to "" and falls to the default arm, so it is never allowed.
    /// </summary>
    public static bool IsAllowed(string currentWindowsCaption, string currentWindowsVersion, string currentWindowsBuild, string targetWindows)
    {
        var current = DetectCurrentFamily(currentWindowsCaption, currentWindowsVersion, currentWindowsBuild);
        var target = DetectTargetFamily(targetWindows);

        // Example: current "10" with target "11" is allowed, but current "11" with target "10" is
        // refused, and so is "8.1" with "10".
        return current switch
        {
            "7" => target == "7",
            "8" => target == "8",
            "8.1" => target == "8.1",
            "10" => target is "10" or "11",
            "11" => target == "11",
            _ => false
        };
    }

    public static string DetectCurrentFamily(string currentWindowsCaption, string currentWindowsVersion, string currentWindowsBuild)
    {
        var captionFamily = DetectTargetFamily(currentWindowsCaption);
        // A caption naming Windows 10 is still checked against the build, because a build of 22000
        // or more resolves to "11".
        if (captionFamily == "10")
        {
            // If parsing fails, captionVersion is null and 0 is used. A two-part version such as
            // "10.0" has a Build of -1. Both values are below 22000, so in these cases only the
            // build string can yield "11".
            _ = Version.TryParse((currentWindowsVersion ?? "").Trim(), out var captionVersion);
            return ResolveWindows10Or11(currentWindowsBuild, captionVersion?.Build ?? 0);
        }

        // Any other family named by the caption is returned as is; the version and build strings
        // are used only when the caption names none.
        if (!string.IsNullOrWhiteSpace(captionFamily))
            return captionFamily;

        // Major/minor pairs map 6.3 to 8.1, 6.2 to 8 and 6.1 to 7. Any other version falls through
        // to the build-number check.
        if (Version.TryParse((currentWindowsVersion ?? "").Trim(), out var version))
        {
            if (version.Major == 10)
                return ResolveWindows10Or11(currentWindowsBuild, version.Build);
            if (version.Major == 6 && version.Minor == 3)
                return "8.1";
            if (version.Major == 6 && version.Minor == 2)
                return "8";
            if (version.Major == 6 && version.Minor == 1)
                return "7";
        }

        return ResolveFamilyFromBuild(currentWindowsBuild);
    }

    /// <summary>
    /// Accepts either display names ("Windows 11 Pro") or short tokens ("win11", "Win-10", "10"),
    /// and returns "" for null, blank or unmatched input.
    /// </summary>
    public static string DetectTargetFamily(string targetWindows)
    {
        var value = (targetWindows ?? "").Trim();
        if (string.IsNullOrWhiteSpace(value))
            return "";

        // Spaces, hyphens and underscores are removed and the text is lowercased, so "Win_8.1"
        // becomes "win8.1" and "WIN 10" becomes "win10".
        var normalized = value.Replace(" ", "", StringComparison.Ordinal)
            .Replace("-", "", StringComparison.Ordinal)
            .Replace("_", "", StringComparison.Ordinal)
            .ToLowerInvariant();

        if (value.Contains("Windows 11", StringComparison.OrdinalIgnoreCase) || normalized.Contains("win11", StringComparison.Ordinal))
            return "11";
        if (value.Contains("Windows 10", StringComparison.OrdinalIgnoreCase) || normalized.Contains("win10", StringComparison.Ordinal))
            return "10";
        // The 8.1 test must come before the 8 test, because "Windows 8.1" contains "Windows 8" and
        // "win81" contains "win8".
        if (value.Contains("Windows 8.1", StringComparison.OrdinalIgnoreCase) || normalized.Contains("win8.1", StringComparison.Ordinal) || normalized.Contains("win81", StringComparison.Ordinal))
            return "8.1";
        if (value.Contains("Windows 8", StringComparison.OrdinalIgnoreCase) || normalized.Contains("win8", StringComparison.Ordinal))
            return "8";
        if (value.Contains("Windows 7", StringComparison.OrdinalIgnoreCase) || normalized.Contains("win7", StringComparison.Ordinal))
            return "7";

        // Only exact bare numbers reach this point, so "10.0" or "Server" return "".
        return value switch
        {
            "11" => "11",
            "10" => "10",
            "8.1" => "8.1",
            "8" => "8",
            "7" => "7",
            _ => ""
        };
    }

    private static string ResolveWindows10Or11(string currentWindowsBuild, int versionBuild)
    {
        // A parsable build string takes priority over the build taken from the version. Example:
        // "19045" gives "10" and "22631" gives "11".
        if (TryParseBuild(currentWindowsBuild, out var build))
            return build >= 22000 ? "11" : "10";

        return versionBuild >= 22000 ? "11" : "10";
    }

    private static string ResolveFamilyFromBuild(string currentWindowsBuild)
    {
        if (!TryParseBuild(currentWindowsBuild, out var build))
            return "";

        // Arms are checked from the highest down, and the first match wins. Example: 9600 gives
        // "8.1", 9599 gives "8", and anything below 7600 gives "".
        return build switch
        {
            >= 22000 => "11",
            >= 10240 => "10",
            >= 9600 => "8.1",
            >= 9200 => "8",
            >= 7600 => "7",
            _ => ""
        };
    }

    private static bool TryParseBuild(string value, out int build)
    {
        // Only the first dot-separated part is used, so "22631.4317" parses as 22631. Null or
        // blank input leaves firstPart null, the parse fails and build is 0.
        var firstPart = (value ?? "").Trim().Split('.', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        return int.TryParse(firstPart, out build);
    }
}

public class WinPePackagePlan
{
    public string PackageRoot { get; set; } = "";
    public string ScriptsRoot { get; set; } = "";
    public string StartnetPath { get; set; } = "";
    public string OrchestratorPowerShellPath { get; set; } = "";
    public string OrchestratorCommandPath { get; set; } = "";
    public string ConfigPath { get; set; } = "";
    /// <summary>
    /// Starts true, so a plan counts as draft-only unless code clears the flag.
    /// </summary>
    public bool IsDraftOnly { get; set; } = true;
    public List<string> GeneratedFiles { get; set; } = [];
    public List<string> Notes { get; set; } = [];
}
