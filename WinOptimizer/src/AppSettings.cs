using System.Text.Json;
using WinOptimizer.Core.Models.Reinstall;

namespace WinOptimizer;

/// <summary>
/// appsettings.json beside the program, or the file that WINOPTIMIZER_SETTINGS names.
/// </summary>
public sealed class AppSettings
{
    public string LicenseServerUri { get; set; } = "";
    public string ImageManifestUri { get; set; } = "";
    public CleanReinstallFeatureFlags CleanReinstallFeatureFlags { get; set; } = new();

    public static AppSettings Load()
    {
        // A blank variable falls back to appsettings.json beside the program; no file, or a JSON
        // null, yields default settings.
        var path = Environment.GetEnvironmentVariable("WINOPTIMIZER_SETTINGS");
        if (string.IsNullOrWhiteSpace(path))
            path = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        return File.Exists(path)
            ? JsonSerializer.Deserialize<AppSettings>(File.ReadAllText(path)) ?? new AppSettings()
            : new AppSettings();
    }
}
