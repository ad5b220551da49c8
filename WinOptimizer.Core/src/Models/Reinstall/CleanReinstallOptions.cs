/*
 * User choices for a clean reinstall: language, keyboard and time zone defaults, edition, target
 * version, an optional product key, and safety requirements such as UEFI and a network driver
 * backup. JsonIgnore leaves the product key out of JSON, and only its last five characters are
 * exposed, through ProductKeyLastFive.
 */
using System;
using System.Text.Json.Serialization;

namespace WinOptimizer.Core.Models.Reinstall;

public class CleanReinstallOptions
{
    public string Language { get; set; } = "uk-UA";
    public string SetupLanguage { get; set; } = "";
    public string KeyboardLayout { get; set; } = "uk-UA";
    public string TimeZoneId { get; set; } = "FLE Standard Time";
    public string Edition { get; set; } = "Auto";
    public string TargetWindowsVersion { get; set; } = "";
    public string TargetWindowsDisplayName { get; set; } = "";
    public string TargetArchitecture { get; set; } = "";
    [JsonIgnore]
    public string? ProductKey { get; set; }
    public bool UseDigitalLicenseWhenPossible { get; set; } = true;
    public bool Require64Bit { get; set; }
    public bool RequireUefi { get; set; } = true;
    public bool AllowBitLockerProtectedTarget { get; set; }
    public bool RequireNetworkDriverSafetyPack { get; set; } = true;
    public bool TreatMissingNetworkDriverBackupAsBlocker { get; set; } = true;
    /// <summary>
    /// Default staging need is 25 GiB: 25 × 1024³ = 26,843,545,600 bytes.
    /// </summary>
    public long RequiredStagingBytes { get; set; } = 25L * 1024 * 1024 * 1024;
    public bool DestructiveActionConfirmed { get; set; }

    /// <summary>
    /// A null, empty or whitespace-only key counts as no key.
    /// </summary>
    public bool HasProductKey => !string.IsNullOrWhiteSpace(ProductKey);

    public string? ProductKeyLastFive
    {
        get
        {
            // Example: "AAAAA-BBBBB-CCCCC" loses its hyphens to become "AAAAABBBBBCCCCC" and
            // yields "CCCCC"; a null key becomes an empty string.
            string normalized = ProductKey?.Replace("-", string.Empty).Trim() ?? "";

            // Fewer than five characters after normalizing gives null, never a partial tail.
            return normalized.Length < 5
                ? null
                : normalized[^5..];
        }
    }
}
