using System.Text.Json;
using WinOptimizer.Core.Enums;
using WinOptimizer.Core.Interfaces;
using WinOptimizer.Core.Models.Reinstall;

namespace WinOptimizer.Services.Reinstall;

/// <summary>
/// Reads the machine through one PowerShell snapshot and turns it into a report, a draft plan, the
/// draft artifacts and a staging dry run. Nothing here changes the PC.
/// </summary>
public sealed partial class CleanReinstallPlanner : ICleanReinstallPlanner
{
    /// <summary>
    /// The constants are lowercase and braced, the form ClassifyPartition lowers the GptType text
    /// to.
    /// </summary>
    private const string EfiGptType = "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}";
    private const string MsrGptType = "{e3c9e316-0b5c-4db8-817d-f92df00215ae}";
    private const string RecoveryGptType = "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}";

    // One query for everything, so the snapshot is consistent and PowerShell starts once.
    internal const string SnapshotQuery =
        "$ErrorActionPreference='SilentlyContinue';" +
        "$os=Get-CimInstance Win32_OperatingSystem;$cpu=Get-CimInstance Win32_Processor|Select-Object -First 1;" +
        "$cs=Get-CimInstance Win32_ComputerSystem;" +
        "$sb=try{Confirm-SecureBootUEFI}catch{$null};" +
        "$bl=try{[string](Get-BitLockerVolume -MountPoint $env:SystemDrive).ProtectionStatus}catch{'Unknown'};" +
        "$parts=@(Get-Partition|ForEach-Object{$v=$_|Get-Volume;$d=Get-Disk -Number $_.DiskNumber;" +
        "$l=[string]$_.DriveLetter;[pscustomobject]@{diskNumber=$_.DiskNumber;partitionNumber=$_.PartitionNumber;" +
        "uniqueId=[string]$_.UniqueId;driveLetter=$l.Trim([char]0);fileSystem=[string]$v.FileSystem;label=[string]$v.FileSystemLabel;" +
        "sizeBytes=[int64]$_.Size;freeBytes=[int64]$v.SizeRemaining;offsetBytes=[int64]$_.Offset;type=[string]$_.Type;gptType=[string]$_.GptType;" +
        "diskPartitionStyle=[string]$d.PartitionStyle;diskBusType=[string]$d.BusType;healthStatus=[string]$v.HealthStatus;" +
        "isBoot=$_.IsBoot;isSystem=$_.IsSystem;isActive=$_.IsActive;" +
        "hasWindowsFolder=($l.Trim([char]0) -ne '' -and (Test-Path ($l.Trim([char]0)+':\\Windows\\System32')))}});" +
        "$nics=@(Get-NetAdapter -Physical|ForEach-Object{$id=$_.PnPDeviceID;" +
        "$drv=Get-CimInstance Win32_PnPSignedDriver|Where-Object{$_.DeviceID -eq $id}|Select-Object -First 1;" +
        "[pscustomobject]@{name=[string]$_.Name;description=[string]$_.InterfaceDescription;macAddress=[string]$_.MacAddress;status=[string]$_.Status;" +
        "isPhysical=$true;isWireless=($_.PhysicalMediaType -match '802\\.11');driverProvider=[string]$drv.DriverProviderName;" +
        "driverVersion=[string]$drv.DriverVersion;driverInfName=[string]$drv.InfName}});" +
        "[pscustomobject]@{os=[pscustomobject]@{caption=$os.Caption;version=$os.Version;buildNumber=$os.BuildNumber;" +
        "edition=(Get-ItemProperty 'HKLM:\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion').EditionID;" +
        "architecture=$os.OSArchitecture;windowsDirectory=$os.WindowsDirectory;systemDrive=$os.SystemDrive};" +
        "processor=[pscustomobject]@{name=$cpu.Name;architecture=@{0='x86';5='ARM';9='x64';12='ARM64'}[[int]$cpu.Architecture];" +
        "addressWidth=$cpu.AddressWidth;dataWidth=$cpu.DataWidth};" +
        "computer=[pscustomobject]@{manufacturer=$cs.Manufacturer;model=$cs.Model};" +
        "firmware=$env:firmware_type;secureBoot=$sb;bitLocker=$bl;partitions=$parts;networkAdapters=$nics}" +
        "|ConvertTo-Json -Depth 6 -Compress";

    /// <summary>
    /// Reads the machine through the snapshot query. The query runs with SilentlyContinue, so data
    /// it cannot read shows up as null or empty fields, which BuildReport turns into defaults.
    /// </summary>
    public async Task<CleanReinstallSystemReport> AnalyzeAsync(
        CleanReinstallOptions options,
        Action<string>? onProgress = null,
        CancellationToken ct = default)
    {
        onProgress?.Invoke("Reading Windows, firmware, disks and network adapters…");
        var (exitCode, output, error) = await ProcessRunner.PowerShellAsync(SnapshotQuery, ct).ConfigureAwait(false);
        // Gives stderr when there is any, or else the exit code.
        if (exitCode != 0)
            throw new InvalidOperationException("The system query failed: " + (error.Trim().Length > 0 ? error.Trim() : "exit code " + exitCode) + ".");
        Snapshot snapshot;
        try
        {
            // Names bind ignoring case, so the query's camelCase keys fill these properties. A
            // JSON null result also throws; empty output throws JsonException, which is wrapped
            // below.
            snapshot = JsonSerializer.Deserialize<Snapshot>(output, SnapshotJson)
                ?? throw new InvalidDataException("The system query returned nothing.");
        }
        catch (JsonException ex)
        {
            // Wrapped so callers handle one exception type for unreadable data, with the parse
            // error kept as the inner exception.
            throw new InvalidDataException("The system query returned unreadable data: " + ex.Message, ex);
        }

        onProgress?.Invoke("Checking partitions and staging space…");
        var report = BuildReport(snapshot, options);
        onProgress?.Invoke("Checking network drivers…");
        // Must come before AddIssues, which reads the pack's IsReady.
        report.NetworkDriverSafetyPack = BuildSafetyPack(report.NetworkAdapters);
        AddIssues(report, options);
        onProgress?.Invoke("Analysis complete.");
        return report;
    }

    private static CleanReinstallSystemReport BuildReport(Snapshot s, CleanReinstallOptions options)
    {
        var os = s.Os ?? new OsInfo();
        var cpu = s.Processor ?? new ProcessorInfo();
        // Every missing field becomes an empty string or a default. "C:" is trimmed to "C" to
        // compare with the partitions' drive letters. Firmware text maps UEFI to Uefi, BIOS or
        // LEGACY to Bios, and anything else, absent included, to Unknown. A blank BitLocker status
        // becomes "Unknown".
        var report = new CleanReinstallSystemReport
        {
            WindowsCaption = os.Caption ?? "",
            WindowsVersion = os.Version ?? "",
            WindowsBuild = os.BuildNumber ?? "",
            WindowsEdition = os.Edition ?? "",
            OperatingSystemArchitecture = os.Architecture ?? "",
            WindowsDirectory = os.WindowsDirectory ?? "",
            SystemDriveLetter = (os.SystemDrive ?? "").TrimEnd(':'),
            ProcessorName = (cpu.Name ?? "").Trim(),
            ProcessorArchitecture = cpu.Architecture ?? "",
            ProcessorAddressWidth = cpu.AddressWidth,
            ProcessorDataWidth = cpu.DataWidth,
            ComputerManufacturer = s.Computer?.Manufacturer ?? "",
            ComputerModel = s.Computer?.Model ?? "",
            FirmwareMode = (s.Firmware ?? "").Trim().ToUpperInvariant() switch
            {
                "UEFI" => FirmwareMode.Uefi,
                "BIOS" or "LEGACY" => FirmwareMode.Bios,
                _ => FirmwareMode.Unknown
            },
            SecureBootEnabled = s.SecureBoot,
            BitLockerProtectionStatus = string.IsNullOrWhiteSpace(s.BitLocker) ? "Unknown" : s.BitLocker.Trim(),
            RequiredStagingBytes = options.RequiredStagingBytes,
            Partitions = s.Partitions ?? [],
            NetworkAdapters = s.NetworkAdapters ?? []
        };
        // Any architecture text containing "64", such as "64-bit", counts.
        report.Is64BitOperatingSystem = report.OperatingSystemArchitecture.Contains("64", StringComparison.Ordinal);
        // DataWidth 64, or x64 or ARM64 from the query's architecture map, counts as capable even
        // under a 32-bit Windows.
        report.Is64BitProcessorCapable = cpu.DataWidth == 64 || report.ProcessorArchitecture is "x64" or "ARM64";

        // Roles must be set first, because both the target and the staging choice filter by role.
        foreach (var partition in report.Partitions)
            partition.Role = ClassifyPartition(partition);
        // Among Windows partitions, the one on the system drive comes first, then the first
        // listed. Null when no partition holds Windows.
        report.TargetWindowsPartition = report.Partitions
            .Where(p => p.Role == ReinstallPartitionRole.Windows)
            .OrderByDescending(p => string.Equals(p.DriveLetter, report.SystemDriveLetter, StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault();
        // The target itself is preferred for staging; otherwise the data partition with the most
        // room that still leaves the headroom free.
        report.StagingSourcePartition = report.CanCreateStagingFromTarget
            ? report.TargetWindowsPartition
            : report.Partitions
                .Where(p => p.Role == ReinstallPartitionRole.Data
                    && p.FreeBytes >= report.RequiredStagingBytes + report.EstimatedMinimumFreeBytesAfterStaging)
                .OrderByDescending(p => p.FreeBytes)
                .FirstOrDefault();
        return report;
    }

    /// <summary>
    /// Checked in this order, so an EFI, MSR or recovery partition is never taken for Windows or
    /// data, even when it has a letter. With neither a Windows folder nor a letter, the role is
    /// Unknown.
    /// </summary>
    private static ReinstallPartitionRole ClassifyPartition(ReinstallPartitionInfo partition)
    {
        // Lowered and trimmed to match the constants.
        var gpt = partition.GptType.Trim().ToLowerInvariant();
        if (gpt == EfiGptType || partition.Type.Equals("System", StringComparison.OrdinalIgnoreCase))
            return ReinstallPartitionRole.EfiSystem;
        if (gpt == MsrGptType || partition.Type.Equals("Reserved", StringComparison.OrdinalIgnoreCase))
            return ReinstallPartitionRole.MicrosoftReserved;
        if (gpt == RecoveryGptType || partition.Type.Equals("Recovery", StringComparison.OrdinalIgnoreCase))
            return ReinstallPartitionRole.Recovery;
        if (partition.HasWindowsFolder)
            return ReinstallPartitionRole.Windows;
        return string.IsNullOrWhiteSpace(partition.DriveLetter) ? ReinstallPartitionRole.Unknown : ReinstallPartitionRole.Data;
    }

    private static CleanReinstallNetworkDriverSafetyPack BuildSafetyPack(List<CleanReinstallNetworkAdapterInfo> adapters)
    {
        // Only physical adapters with an INF name qualify, so an empty list gives a pack that is
        // not ready.
        var backed = adapters.Where(a => a.IsPhysical && a.HasDriverPackage).ToList();
        var pack = new CleanReinstallNetworkDriverSafetyPack
        {
            IsReady = backed.Count > 0,
            Adapters = backed,
            DriverInfNames = backed.Select(a => a.DriverInfName).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
        };
        pack.Notes.Add(pack.IsReady
            ? $"{pack.DriverInfNames.Count} network driver package(s) would be exported before the reinstall."
            : "No physical network adapter with a driver package was found.");
        return pack;
    }

    private static void AddIssues(CleanReinstallSystemReport report, CleanReinstallOptions options)
    {
        var issues = report.Issues;
        // An empty family from the policy means the installed version was not recognised.
        if (WindowsTargetVersionPolicy.DetectCurrentFamily(report.WindowsCaption, report.WindowsVersion, report.WindowsBuild) == "")
            issues.Add(CleanReinstallIssue.Blocker("windows_unknown", "The installed Windows version was not recognised.",
                "Run the analysis on Windows 7 or later."));
        // An Unknown firmware mode also fails here when UEFI is required.
        if (options.RequireUefi && report.FirmwareMode != FirmwareMode.Uefi)
            issues.Add(CleanReinstallIssue.Blocker("firmware_not_uefi", $"The firmware runs in {report.FirmwareMode} mode, but UEFI is required.",
                "Switch the firmware to UEFI mode before reinstalling."));
        if (options.Require64Bit && !report.Is64BitProcessorCapable)
            issues.Add(CleanReinstallIssue.Blocker("not_64bit", "The processor cannot run 64-bit Windows.",
                "Choose a 32-bit image or another PC."));
        // Only the status "On", ignoring case, counts; Off or Unknown raises nothing.
        if (report.BitLockerProtectionStatus.Equals("On", StringComparison.OrdinalIgnoreCase))
            issues.Add(options.AllowBitLockerProtectedTarget
                ? CleanReinstallIssue.Warning("bitlocker_on", "BitLocker protects the Windows partition.", "Keep the recovery key at hand.")
                : CleanReinstallIssue.Blocker("bitlocker_on", "BitLocker protects the Windows partition.",
                    "Turn BitLocker off or suspend it, then check again."));
        if (report.TargetWindowsPartition is null)
            issues.Add(CleanReinstallIssue.Blocker("windows_partition_missing", "No partition holding Windows was found.",
                "Check that the system drive is visible to Windows."));
        // Without UEFI required, the missing EFI partition is only a warning.
        if (!report.Partitions.Any(p => p.Role == ReinstallPartitionRole.EfiSystem))
            issues.Add(options.RequireUefi
                ? CleanReinstallIssue.Blocker("efi_partition_missing", "No EFI system partition was found.", "A UEFI install needs an EFI system partition.")
                : CleanReinstallIssue.Warning("efi_partition_missing", "No EFI system partition was found."));
        // Names the same sum BuildReport used to pick a staging partition: required bytes plus the
        // headroom.
        if (report.StagingSourcePartition is null)
            issues.Add(CleanReinstallIssue.Blocker("staging_space_low",
                $"No partition has {FormatGiB(report.RequiredStagingBytes + report.EstimatedMinimumFreeBytesAfterStaging)} free for the setup files.",
                "Free up space on the Windows partition."));
        if (options.RequireNetworkDriverSafetyPack && !report.NetworkDriverSafetyPack.IsReady)
        {
            const string message = "No network driver can be backed up, so the new Windows may have no network.";
            const string advice = "Keep a network driver on a USB stick, or connect by cable.";
            issues.Add(options.TreatMissingNetworkDriverBackupAsBlocker
                ? CleanReinstallIssue.Blocker("network_driver_missing", message, advice)
                : CleanReinstallIssue.Warning("network_driver_missing", message, advice));
        }
        // SecureBoot is nullable: false warns, and null, when Confirm-SecureBootUEFI failed, is
        // only info.
        if (report.SecureBootEnabled == false)
            issues.Add(CleanReinstallIssue.Warning("secure_boot_off", "Secure Boot is off.", "Turn Secure Boot on in the firmware settings."));
        else if (report.SecureBootEnabled is null)
            issues.Add(CleanReinstallIssue.Info("secure_boot_unknown", "The Secure Boot state could not be read."));
    }

    /// <summary>
    /// Builds the plan from a report that has already been analyzed. Nothing here reads the
    /// machine.
    /// </summary>
    public CleanReinstallInstallPlan BuildDraftPlan(CleanReinstallSystemReport report, CleanReinstallOptions options)
    {
        // The EFI partition on the target's disk is preferred, else any EFI partition. With no
        // target the first comparison never matches, so the fallback applies.
        var plan = new CleanReinstallInstallPlan
        {
            FirmwareMode = report.FirmwareMode,
            Options = options,
            TargetWindowsPartition = report.TargetWindowsPartition,
            BootSystemPartition = report.Partitions.FirstOrDefault(p => p.Role == ReinstallPartitionRole.EfiSystem
                && p.DiskNumber == report.TargetWindowsPartition?.DiskNumber)
                ?? report.Partitions.FirstOrDefault(p => p.Role == ReinstallPartitionRole.EfiSystem),
            StagingSourcePartition = report.StagingSourcePartition,
            NetworkDriverSafetyPack = report.NetworkDriverSafetyPack,
            Issues = [.. report.Issues]
        };
        // A blank target version skips the transition check.
        if (!string.IsNullOrWhiteSpace(options.TargetWindowsVersion)
            && !WindowsTargetVersionPolicy.IsAllowed(report.WindowsCaption, report.WindowsVersion, report.WindowsBuild, options.TargetWindowsVersion))
        {
            plan.Issues.Add(CleanReinstallIssue.Blocker(WindowsTargetVersionPolicy.UnsupportedTransitionCode,
                $"Moving from {report.WindowsCaption} to Windows {options.TargetWindowsVersion} is not supported.",
                "Choose the same Windows family, or Windows 11 from Windows 10."));
        }

        // Counted here from Issues, after the last blocker has been added.
        plan.BlockerCount = plan.Issues.Count(i => i.Severity == CleanReinstallIssueSeverity.Blocker);
        plan.WarningCount = plan.Issues.Count(i => i.Severity == CleanReinstallIssueSeverity.Warning);
        plan.InfoCount = plan.Issues.Count(i => i.Severity == CleanReinstallIssueSeverity.Info);
        // Executable needs no blocker and the confirmation as well.
        plan.IsExecutable = plan.BlockerCount == 0 && options.DestructiveActionConfirmed;
        // Blocker messages are joined by spaces. With no blocker, the reason is the missing
        // confirmation, or empty when it is confirmed.
        plan.NonExecutableReason = plan.BlockerCount > 0
            ? "Blocked: " + string.Join(" ", plan.Issues.Where(i => i.BlocksInstall).Select(i => i.Message))
            : options.DestructiveActionConfirmed ? "" : "The destructive action has not been confirmed.";

        // The display name wins; otherwise "Windows" plus the version, or "(current version)" when
        // the version is blank.
        var target = string.IsNullOrWhiteSpace(options.TargetWindowsDisplayName)
            ? "Windows " + (options.TargetWindowsVersion.Length > 0 ? options.TargetWindowsVersion : "(current version)")
            : options.TargetWindowsDisplayName;
        plan.HumanSummary = $"Clean reinstall of {target} ({options.Edition}, {options.Language}) onto "
            + (plan.TargetWindowsPartition?.DisplayName ?? "no partition found")
            + $": {plan.BlockerCount} blocker(s), {plan.WarningCount} warning(s). "
            + (plan.IsExecutable ? "Ready once staging is enabled." : plan.NonExecutableReason);

        // The staging line shows the same needed sum as the issue check.
        plan.SafetyChecks =
        [
            $"Windows partition: {plan.TargetWindowsPartition?.DisplayName ?? "not found"}",
            $"EFI system partition: {plan.BootSystemPartition?.DisplayName ?? "not found"}",
            $"Firmware: {report.FirmwareMode}, Secure Boot: {(report.SecureBootEnabled is null ? "unknown" : report.SecureBootEnabled.Value ? "on" : "off")}",
            $"BitLocker: {report.BitLockerProtectionStatus}",
            $"Staging: {FormatGiB(plan.StagingSourcePartition?.FreeBytes ?? 0)} free, {FormatGiB(report.RequiredStagingBytes + report.EstimatedMinimumFreeBytesAfterStaging)} needed",
            $"Network drivers to back up: {plan.NetworkDriverSafetyPack.DriverInfNames.Count}",
            $"Destructive action confirmed: {(options.DestructiveActionConfirmed ? "yes" : "no")}"
        ];

        (string Key, string Title, string Description, bool Destructive, bool WinPe)[] steps =
        [
            ("backup-network-drivers", "Back up network drivers", "Export the network driver packages to the staging folder.", false, false),
            ("stage-setup-sources", "Stage setup sources", "Copy the verified Windows image and language packs to the staging folder.", false, false),
            ("prepare-winpe", "Prepare WinPE", "Write the WinPE scripts and configuration.", false, false),
            ("boot-winpe-once", "Boot WinPE once", "Add a one-time boot entry for WinPE and restart.", false, false),
            ("format-windows-partition", "Format the Windows partition", $"Format {plan.TargetWindowsPartition?.DisplayName ?? "the Windows partition"}.", true, true),
            ("apply-image", "Apply the Windows image", "Apply the chosen edition to the Windows partition.", true, true),
            ("configure-boot", "Configure boot", "Write the boot files to the EFI system partition.", true, true),
            ("first-boot-setup", "First boot setup", $"Answer setup with {options.Language}, keyboard {options.KeyboardLayout}, time zone {options.TimeZoneId}.", false, false),
            ("restore-network-drivers", "Restore network drivers", "Install the backed-up network drivers.", false, false),
            ("install-apps", "Install apps", "Start the post-install launcher for the chosen apps.", false, false)
        ];
        // Order is 1-based from the position in the table. The destructive WinPE steps sit between
        // booting WinPE once and first boot setup.
        plan.Steps = steps.Select((s, i) => new CleanReinstallPlanStep
        {
            Order = i + 1, Key = s.Key, Title = s.Title, Description = s.Description, IsDestructive = s.Destructive, RequiresWinPe = s.WinPe
        }).ToList();
        return plan;
    }

    public async Task<CleanReinstallInstallPlan> CreateDraftPlanAsync(
        CleanReinstallOptions options,
        Action<string>? onProgress = null,
        CancellationToken ct = default)
    {
        // Analyses the machine on every call; the report is not kept.
        var report = await AnalyzeAsync(options, onProgress, ct).ConfigureAwait(false);
        return BuildDraftPlan(report, options);
    }

    /// <summary>
    /// Example: 26,843,545,600 bytes gives "25 GiB"; 1.5 GiB gives "1.5 GiB", with at most one
    /// decimal.
    /// </summary>
    private static string FormatGiB(long bytes) => $"{bytes / (1024d * 1024 * 1024):0.#} GiB";

    private static readonly JsonSerializerOptions SnapshotJson = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// The shape of the query's JSON. Every part is nullable because the query can leave any of it
    /// out.
    /// </summary>
    private sealed class Snapshot
    {
        public OsInfo? Os { get; set; }
        public ProcessorInfo? Processor { get; set; }
        public ComputerInfo? Computer { get; set; }
        public string? Firmware { get; set; }
        /// <summary>
        /// Null when Confirm-SecureBootUEFI failed; the query catches the error and writes null.
        /// </summary>
        public bool? SecureBoot { get; set; }
        public string? BitLocker { get; set; }
        public List<ReinstallPartitionInfo>? Partitions { get; set; }
        public List<CleanReinstallNetworkAdapterInfo>? NetworkAdapters { get; set; }
    }

    private sealed class OsInfo
    {
        public string? Caption { get; set; }
        public string? Version { get; set; }
        public string? BuildNumber { get; set; }
        public string? Edition { get; set; }
        public string? Architecture { get; set; }
        public string? WindowsDirectory { get; set; }
        public string? SystemDrive { get; set; }
    }

    private sealed class ProcessorInfo
    {
        public string? Name { get; set; }
        public string? Architecture { get; set; }
        /// <summary>
        /// Both stay 0 when the query leaves them out.
        /// </summary>
        public int AddressWidth { get; set; }
        public int DataWidth { get; set; }
    }

    private sealed class ComputerInfo
    {
        public string? Manufacturer { get; set; }
        public string? Model { get; set; }
    }
}
