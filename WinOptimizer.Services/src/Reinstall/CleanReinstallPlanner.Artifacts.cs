using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using WinOptimizer.Core.Models.Reinstall;

namespace WinOptimizer.Services.Reinstall;

public sealed partial class CleanReinstallPlanner
{
    /// <summary>
    /// Enums are written as names, not numbers, in both the plan file and the manifest.
    /// </summary>
    private static readonly JsonSerializerOptions PlanJson = new()
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() }
    };

    /// <summary>
    /// Writes the draft files, then their list with SHA-256 and a hash of that list, and checks
    /// what was written. The product key never reaches a file: the plan's options leave it out.
    /// </summary>
    public async Task<CleanReinstallArtifactSet> WriteDraftArtifactsAsync(
        CleanReinstallInstallPlan plan,
        string? rootDirectory = null,
        CancellationToken ct = default)
    {
        // CommonApplicationData can come back empty, and then the temp folder is used instead.
        var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        // Each plan writes under its own OperationId, so drafts from different plans never share a
        // folder. A given root is used as is, made absolute.
        var root = Path.GetFullPath(rootDirectory ?? Path.Combine(string.IsNullOrWhiteSpace(common)
            ? Path.GetTempPath() : common, "WinFlow", "CleanReinstall", "Drafts", plan.OperationId));
        // Does nothing if the folder exists; files already there with the same names are
        // overwritten below.
        Directory.CreateDirectory(root);
        var o = plan.Options;
        // Each table entry gives the key, the file name, the set property that receives the path,
        // and the text. SetupComplete.cmd calls RestoreNetworkDrivers.cmd and registers
        // FirstLogonTask.xml from its own folder, so these files must stay together. The VBS finds
        // its .ps1 by swapping the extension of its own path.
        var set = new CleanReinstallArtifactSet { RootDirectory = root };

        (string Key, string Name, Action<string> SetPath, string Content)[] files =
        [
            ("install-plan", "install-plan.json", p => set.InstallPlanPath = p, JsonSerializer.Serialize(plan, PlanJson)),
            ("unattend", "autounattend.xml", p => set.UnattendPath = p, UnattendXml(o)),
            ("oobe", "oobe.xml", p => set.OobeXmlPath = p, OobeXml(o)),
            ("setup-complete", "SetupComplete.cmd", p => set.SetupCompletePath = p,
                "@echo off\r\nrem Runs once at the end of Windows setup.\r\n" +
                "call \"%~dp0RestoreNetworkDrivers.cmd\"\r\n" +
                "schtasks /Create /TN \"WinFlow First Logon\" /XML \"%~dp0FirstLogonTask.xml\" /F\r\n"),
            ("first-logon-task", "FirstLogonTask.xml", p => set.FirstLogonTaskPath = p, FirstLogonTaskXml()),
            ("post-install-launcher", "PostInstallLauncher.ps1", p => set.PostInstallLauncherPath = p,
                "# Installs the apps chosen in WinFlow once the user is signed in.\r\n" +
                $"$operation = '{plan.OperationId}'\r\n" +
                "Get-Content (Join-Path $PSScriptRoot 'apps.txt') -ErrorAction SilentlyContinue | ForEach-Object {\r\n" +
                "  winget install --id $_ --exact --silent --accept-package-agreements --accept-source-agreements\r\n}\r\n"),
            ("post-install-launcher-vbs", "PostInstallLauncher.vbs", p => set.PostInstallLauncherVbsPath = p,
                "' Starts the launcher without a console window.\r\n" +
                "CreateObject(\"WScript.Shell\").Run \"powershell -NoProfile -ExecutionPolicy Bypass -File \"\"\" & " +
                "Replace(WScript.ScriptFullName, \".vbs\", \".ps1\") & \"\"\"\", 0, False\r\n"),
            ("network-driver-restore", "RestoreNetworkDrivers.cmd", p => set.NetworkDriverRestorePath = p,
                "@echo off\r\nrem Restores the network drivers exported before the reinstall.\r\n" +
                string.Concat(plan.NetworkDriverSafetyPack.DriverInfNames.Select(inf => $"rem driver package: {inf}\r\n")) +
                "pnputil /add-driver \"%~dp0NetworkDrivers\\*.inf\" /subdirs /install\r\n"),
            ("summary", "summary.txt", p => set.SummaryPath = p,
                plan.HumanSummary + Environment.NewLine + Environment.NewLine +
                string.Join(Environment.NewLine, plan.SafetyChecks) + Environment.NewLine + Environment.NewLine +
                string.Join(Environment.NewLine, plan.Steps.Select(s => $"{s.Order}. {s.Title}: {s.Description}")) + Environment.NewLine),
            ("readme", "README.txt", p => set.ReadmePath = p,
                "WinFlow clean reinstall draft " + plan.OperationId + Environment.NewLine +
                "These files are drafts. Nothing on this PC has been changed." + Environment.NewLine +
                "artifact-manifest.json lists every file with its SHA-256; artifact-manifest.sha256 holds the hash of that list." + Environment.NewLine)
        ];

        // Each hash is taken from the exact bytes written (UTF-8, no byte order mark), so the list
        // matches the disk until a file is changed.
        foreach (var (key, name, setPath, content) in files)
        {
            var path = Path.Combine(root, name);
            var bytes = Encoding.UTF8.GetBytes(content);
            await File.WriteAllBytesAsync(path, bytes, ct).ConfigureAwait(false);
            // A path is recorded only after its write succeeds. A failed write throws and leaves
            // the later paths empty.
            setPath(path);
            set.Files.Add(new CleanReinstallArtifactFile
            {
                Key = key, RelativePath = name, FullPath = path, SizeBytes = bytes.Length,
                Sha256 = Convert.ToHexStringLower(SHA256.HashData(bytes))
            });
        }

        set.ManifestPath = Path.Combine(root, "artifact-manifest.json");
        set.ManifestHashPath = Path.Combine(root, "artifact-manifest.sha256");
        // FullPath is left out, so the list does not depend on where the root folder is.
        var list = JsonSerializer.SerializeToUtf8Bytes(
            set.Files.Select(f => new { f.Key, f.RelativePath, f.SizeBytes, f.Sha256 }), PlanJson);
        await File.WriteAllBytesAsync(set.ManifestPath, list, ct).ConfigureAwait(false);
        // The hash file holds only the lowercase hex digest, with no file name or newline.
        await File.WriteAllTextAsync(set.ManifestHashPath, Convert.ToHexStringLower(SHA256.HashData(list)), ct).ConfigureAwait(false);

        // Validation rereads the files from disk instead of trusting the bytes held in memory.
        set.Validation = await ValidateAsync(set, plan, ct).ConfigureAwait(false);
        return set;
    }

    /// <summary>
    /// Rechecks every listed file against its hash and searches each one for the product key. The
    /// manifest is not among the Files, so only its hash file covers it.
    /// </summary>
    private static async Task<CleanReinstallValidationResult> ValidateAsync(
        CleanReinstallArtifactSet set, CleanReinstallInstallPlan plan, CancellationToken ct)
    {
        var result = new CleanReinstallValidationResult();
        foreach (var file in set.Files)
        {
            if (!File.Exists(file.FullPath))
            {
                result.Errors.Add("Missing artifact: " + file.RelativePath);
                // A missing file is reported once, and its other checks are skipped.
                continue;
            }
            var bytes = await File.ReadAllBytesAsync(file.FullPath, ct).ConfigureAwait(false);
            if (Convert.ToHexStringLower(SHA256.HashData(bytes)) != file.Sha256)
                result.Errors.Add("Artifact changed after writing: " + file.RelativePath);
            // Searches for the key as typed, dashes included, ignoring case, over the file decoded
            // as UTF-8.
            if (plan.Options.HasProductKey && Encoding.UTF8.GetString(bytes).Contains(plan.Options.ProductKey!, StringComparison.OrdinalIgnoreCase))
                result.Errors.Add("Artifact holds the product key: " + file.RelativePath);
        }
        var listHash = Convert.ToHexStringLower(SHA256.HashData(await File.ReadAllBytesAsync(set.ManifestPath, ct).ConfigureAwait(false)));
        // Trimmed, so whitespace around the digest in the hash file does not fail the check.
        if (listHash != (await File.ReadAllTextAsync(set.ManifestHashPath, ct).ConfigureAwait(false)).Trim())
            result.Errors.Add("The artifact list does not match its hash.");
        // A plan that cannot run only adds a warning; the drafts themselves can still be valid.
        if (!plan.IsExecutable)
            result.Warnings.Add("Draft only: " + (plan.NonExecutableReason.Length > 0 ? plan.NonExecutableReason : "not executable."));
        return result;
    }

    /// <summary>
    /// Escapes &amp;, &lt;, &gt;, quotes and apostrophes, so option text cannot break the XML. Null
    /// becomes an empty string.
    /// </summary>
    private static string E(string value) => SecurityElement.Escape(value) ?? "";

    private static string UnattendXml(CleanReinstallOptions o)
    {
        // The setup screens fall back to Language when SetupLanguage is blank.
        var setupLanguage = E(string.IsNullOrWhiteSpace(o.SetupLanguage) ? o.Language : o.SetupLanguage);
        // In a raw string the indentation up to the closing quotes is removed, and the blank line
        // before them ends the text with a newline.
        return $"""
            <?xml version="1.0" encoding="utf-8"?>
            <unattend xmlns="urn:schemas-microsoft-com:unattend">
              <settings pass="windowsPE">
                <component name="Microsoft-Windows-International-Core-WinPE" processorArchitecture="amd64" publicKeyToken="31bf3856ad364e35" language="neutral" versionScope="nonSxS">
                  <SetupUILanguage><UILanguage>{setupLanguage}</UILanguage></SetupUILanguage>
                  <InputLocale>{E(o.KeyboardLayout)}</InputLocale>
                  <SystemLocale>{E(o.Language)}</SystemLocale>
                  <UILanguage>{E(o.Language)}</UILanguage>
                  <UserLocale>{E(o.Language)}</UserLocale>
                </component>
              </settings>
              <settings pass="oobeSystem">
                <component name="Microsoft-Windows-International-Core" processorArchitecture="amd64" publicKeyToken="31bf3856ad364e35" language="neutral" versionScope="nonSxS">
                  <InputLocale>{E(o.KeyboardLayout)}</InputLocale>
                  <SystemLocale>{E(o.Language)}</SystemLocale>
                  <UILanguage>{E(o.Language)}</UILanguage>
                  <UserLocale>{E(o.Language)}</UserLocale>
                </component>
                <component name="Microsoft-Windows-Shell-Setup" processorArchitecture="amd64" publicKeyToken="31bf3856ad364e35" language="neutral" versionScope="nonSxS">
                  <TimeZone>{E(o.TimeZoneId)}</TimeZone>
                </component>
              </settings>
            </unattend>

            """;
    }

    private static string OobeXml(CleanReinstallOptions o)
    {
        return $"""
            <?xml version="1.0" encoding="utf-8"?>
            <FirstExperience>
              <oobe>
                <defaults>
                  <language>{E(o.Language)}</language>
                  <location>{E(o.Language)}</location>
                  <keyboard>{E(o.KeyboardLayout)}</keyboard>
                  <timezone>{E(o.TimeZoneId)}</timezone>
                </defaults>
              </oobe>
            </FirstExperience>

            """;
    }

    /// <summary>
    /// The launcher path uses a WinFlow folder on the system drive, the same folder name under
    /// which staging places the artifacts.
    /// </summary>
    private static string FirstLogonTaskXml() => """
        <?xml version="1.0" encoding="utf-8"?>
        <Task version="1.2" xmlns="http://schemas.microsoft.com/windows/2004/02/mit/task">
          <Triggers><LogonTrigger><Enabled>true</Enabled></LogonTrigger></Triggers>
          <Actions Context="Author">
            <Exec>
              <Command>wscript.exe</Command>
              <Arguments>"%SystemDrive%\WinFlow\PostInstallLauncher.vbs"</Arguments>
            </Exec>
          </Actions>
        </Task>

        """;
}
