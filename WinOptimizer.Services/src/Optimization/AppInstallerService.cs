namespace WinOptimizer.Services.Optimization;

/// <summary>
/// Installs the everyday apps through winget and removes products by name, as Windows does.
/// </summary>
public class AppInstallerService
{
    /// <summary>
    /// Selected is the first selection shown to the user; WingetId is what InstallAsync passes to
    /// --id.
    /// </summary>
    public sealed record AppInfo(string Id, string Name, string Description, bool Selected, string WingetId);

    // Id (the key AppItemViewModel localizes) -> name shown, fallback description, first
    // selection and the winget package id.
    private static readonly (string Id, string Name, string Description, bool Selected, string WingetId)[] Catalog =
    [
        ("chrome", "Google Chrome", "Browser", true, "Google.Chrome"),
        ("firefox", "Mozilla Firefox", "Browser", false, "Mozilla.Firefox"),
        ("telegram", "Telegram", "Messenger", true, "Telegram.TelegramDesktop"),
        ("whatsapp", "WhatsApp", "Messenger", false, "9NKSQGP7F2NH"),
        ("winrar", "WinRAR", "Archiver", false, "RARLab.WinRAR"),
        ("7zip", "7-Zip", "Archiver", true, "7zip.7zip"),
        ("vlc", "VLC media player", "Media player", true, "VideoLAN.VLC"),
        ("aida64", "AIDA64 Extreme", "PC diagnostics", false, "FinalWire.AIDA64.Extreme"),
        ("notepadpp", "Notepad++", "Text editor", false, "Notepad++.Notepad++"),
        ("everything", "Everything", "Fast file search", false, "voidtools.Everything"),
        ("lightshot", "Lightshot", "Screenshots", false, "Skillbrains.Lightshot"),
        ("anydesk", "AnyDesk", "Remote access", false, "AnyDeskSoftwareGmbH.AnyDesk"),
        ("teamviewer", "TeamViewer", "Remote access", false, "TeamViewer.TeamViewer"),
        ("qbittorrent", "qBittorrent", "Torrent client", false, "qBittorrent.qBittorrent"),
        ("vcredist", "Microsoft Visual C++ Redistributable", "System libraries", true, "Microsoft.VCRedist.2015+.x64"),
    ];

    // winget's "no applicable upgrade": the package is already installed and current. Where the
    // exit status keeps only its low byte, winget's own message tells the same.
    private const int AlreadyInstalledExitCode = unchecked((int)0x8A15002B);

    /// <summary>
    /// Builds a new list from the fixed catalog on each call, in catalog order.
    /// </summary>
    public IReadOnlyList<AppInfo> GetAvailableApps() =>
        Catalog.Select(app => new AppInfo(app.Id, app.Name, app.Description, app.Selected, app.WingetId)).ToList();

    public async Task<(bool Success, string Message)> InstallAsync(AppInfo app, CancellationToken ct = default)
    {
        var (exitCode, output, error) = await ProcessRunner.RunAsync("winget",
            ["install", "--id", app.WingetId, "--exact", "--silent",
             "--accept-package-agreements", "--accept-source-agreements"], ct).ConfigureAwait(false);
        // An already installed package counts as success, so a rerun does not report failures for
        // apps that are present.
        var alreadyInstalled = exitCode == AlreadyInstalledExitCode
            || output.Contains("existing package already installed", StringComparison.OrdinalIgnoreCase);
        // The message is the last non-blank line of output, whether the install succeeded or not.
        return (exitCode == 0 || alreadyInstalled, LastLine(output, error));
    }

    public async Task<(bool Success, string Message)> UninstallAsync(string displayName, CancellationToken ct = default)
    {
        var (exitCode, output, error) = await ProcessRunner.RunAsync("winget",
            ["uninstall", "--name", displayName, "--exact", "--silent", "--accept-source-agreements"], ct).ConfigureAwait(false);
        // Matches the exact display name. Any nonzero exit, including no match, counts as failure.
        return (exitCode == 0, LastLine(output, error));
    }

    /// <summary>
    /// Stdout comes first and stderr last, so an error line becomes the message when both have
    /// text. With no text at all the message is empty.
    /// </summary>
    private static string LastLine(string output, string error) =>
        (output + "\n" + error).Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .LastOrDefault() ?? "";
}
