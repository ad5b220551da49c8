using System.Security.Cryptography;
using System.Text.Json.Nodes;
using WinOptimizer.Core.Enums;
using WinOptimizer.Core.Models.Reinstall;
using WinOptimizer.Services.Reinstall;
using Xunit;

namespace WinFlow.Tests;

public class PlannerTests
{
    private readonly CleanReinstallPlanner _planner = new();

    private async Task<List<string>> IssueCodesAsync(Action<JsonObject> edit, CleanReinstallOptions? options = null, CleanReinstallIssueSeverity severity = CleanReinstallIssueSeverity.Blocker)
    {
        using var machine = new TestMachine(edit);
        var report = await _planner.AnalyzeAsync(options ?? new CleanReinstallOptions());
        return report.Issues.Where(i => i.Severity == severity).Select(i => i.Code).ToList();
    }

    [Fact]
    public async Task ReadyMachineGivesReportWithoutBlockersAndPlanWithSteps()
    {
        using var machine = new TestMachine();
        var progress = new List<string>();
        var options = new CleanReinstallOptions();
        var report = await _planner.AnalyzeAsync(options, progress.Add);

        Assert.Equal("Microsoft Windows 10 Pro", report.WindowsCaption);
        Assert.Equal("19045", report.WindowsBuild);
        Assert.Equal(FirmwareMode.Uefi, report.FirmwareMode);
        Assert.True(report.Is64BitProcessorCapable);
        Assert.Equal("C", report.TargetWindowsPartition!.DriveLetter);
        Assert.Same(report.TargetWindowsPartition, report.StagingSourcePartition);
        Assert.Equal(["oem12.inf"], report.NetworkDriverSafetyPack.DriverInfNames);
        Assert.Equal(CleanReinstallReadiness.Ready, report.Readiness);
        Assert.True(progress.Count >= 3);

        var plan = _planner.BuildDraftPlan(report, options);
        Assert.Equal(0, plan.BlockerCount);
        Assert.False(plan.IsExecutable);
        Assert.Equal(1, plan.BootSystemPartition!.PartitionNumber);
        Assert.Equal(Enumerable.Range(1, plan.Steps.Count), plan.Steps.Select(s => s.Order));
        Assert.Contains(plan.Steps, s => s.IsDestructive && s.RequiresWinPe);
        options.DestructiveActionConfirmed = true;
        Assert.True(_planner.BuildDraftPlan(report, options).IsExecutable);
    }

    [Fact]
    public async Task EachRuleRaisesItsIssue()
    {
        Assert.Contains("firmware_not_uefi", await IssueCodesAsync(m => m["firmware"] = "Legacy"));
        Assert.Contains("bitlocker_on", await IssueCodesAsync(m => m["bitLocker"] = "On"));
        Assert.Contains("bitlocker_on", await IssueCodesAsync(m => m["bitLocker"] = "On",
            new CleanReinstallOptions { AllowBitLockerProtectedTarget = true }, CleanReinstallIssueSeverity.Warning));
        Assert.Contains("staging_space_low", await IssueCodesAsync(m => m["partitions"]![2]!["freeBytes"] = 20L << 30));
        Assert.Contains("network_driver_missing", await IssueCodesAsync(m => m["networkAdapters"]![0]!["driverInfName"] = ""));
        Assert.Contains("network_driver_missing", await IssueCodesAsync(m => m["networkAdapters"] = new JsonArray(),
            new CleanReinstallOptions { TreatMissingNetworkDriverBackupAsBlocker = false }, CleanReinstallIssueSeverity.Warning));
        Assert.Contains("windows_partition_missing", await IssueCodesAsync(m => m["partitions"]![2]!["hasWindowsFolder"] = false));
        Assert.Contains("secure_boot_off", await IssueCodesAsync(m => m["secureBoot"] = false, null, CleanReinstallIssueSeverity.Warning));

        using var machine = new TestMachine();
        var options = new CleanReinstallOptions { TargetWindowsVersion = "8.1" };
        var plan = _planner.BuildDraftPlan(await _planner.AnalyzeAsync(options), options);
        Assert.Contains(plan.Issues, i => i.Code == WindowsTargetVersionPolicy.UnsupportedTransitionCode && i.BlocksInstall);
        Assert.False(plan.IsExecutable);
    }

    [Fact]
    public async Task FailingOrUnreadableQueryIsAnError()
    {
        using var machine = new TestMachine();
        File.WriteAllText(machine.StatePath, "not json");
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => _planner.AnalyzeAsync(new CleanReinstallOptions()));
        Assert.StartsWith("The system query failed", error.Message);
    }

    [Fact]
    public async Task DraftArtifactsAreWrittenListedWithSha256WithoutProductKeyAndValid()
    {
        using var machine = new TestMachine();
        var options = new CleanReinstallOptions { ProductKey = "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY", Language = "pl-PL", KeyboardLayout = "pl-PL" };
        var plan = await _planner.CreateDraftPlanAsync(options);
        var root = Path.Combine(machine.Folder, "draft");
        var set = await _planner.WriteDraftArtifactsAsync(plan, root);

        Assert.True(set.Validation.IsValid, string.Join("; ", set.Validation.Errors));
        Assert.Equal(10, set.Files.Count);
        foreach (var file in set.Files)
        {
            var bytes = File.ReadAllBytes(file.FullPath);
            Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(bytes)), file.Sha256);
            Assert.DoesNotContain("ABCDE", System.Text.Encoding.UTF8.GetString(bytes));
        }
        Assert.Contains("<UILanguage>pl-PL</UILanguage>", File.ReadAllText(set.UnattendPath));
        Assert.Equal(Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(set.ManifestPath))), File.ReadAllText(set.ManifestHashPath));
        foreach (var path in new[] { set.InstallPlanPath, set.OobeXmlPath, set.SetupCompletePath, set.FirstLogonTaskPath, set.PostInstallLauncherPath,
                     set.PostInstallLauncherVbsPath, set.NetworkDriverRestorePath, set.SummaryPath, set.ReadmePath })
            Assert.True(File.Exists(path), path);
    }

    [Fact]
    public async Task StagingDryRunListsArtifactsAndWithAManifestTheChosenImages()
    {
        using var machine = new TestMachine();
        var options = new CleanReinstallOptions { Edition = "win11-pro", Language = "uk-UA" };
        var report = await _planner.AnalyzeAsync(options);
        var plan = _planner.BuildDraftPlan(report, options);
        var artifacts = await _planner.WriteDraftArtifactsAsync(plan, Path.Combine(machine.Folder, "draft"));

        var bare = _planner.BuildStagingDryRun(report, plan);
        Assert.True(bare.CanPrepare);
        Assert.Empty(bare.Files);
        Assert.StartsWith(@"C:\WinFlowStaging\", bare.ProposedRoot);

        var manifest = await new WindowsImageManifestTrustService(new HttpClient(new CdnHandler()), Path.Combine(machine.Folder, "cache"))
            .LoadTrustedForStagingAsync(new WindowsImageManifest { Source = new() { ManifestUri = TestMachine.StubManifestUri } });
        var withManifest = _planner.BuildStagingDryRun(report, plan, artifacts, manifest);
        var images = withManifest.Files.Where(f => f.IsManifestImage).ToList();
        Assert.Equal(10, withManifest.Files.Count - images.Count);
        Assert.Equal(["win11-x64/sources/install.wim", "win11-x64/sources/boot.wim", "win11-x64/boot/boot.sdi",
            "win11-x64/langpacks/Microsoft-Windows-Client-Language-Pack_x64_uk-ua.cab"], images.Select(f => f.DestinationRelativePath));
        Assert.All(images, f => Assert.Equal("", f.SourcePath));
        Assert.Contains(withManifest.Warnings, w => w.StartsWith("Not downloaded yet"));

        var verification = new WindowsImageVerificationResult
        {
            Files = manifest.Files.Select(f => new WindowsImageFileStatus { File = f, LocalPath = "/images/" + f.RelativePath }).ToList()
        };
        var verified = _planner.BuildStagingDryRun(report, plan, artifacts, manifest, verification);
        Assert.Equal("/images/win11-x64/sources/install.wim", verified.Files.First(f => f.IsManifestImage).SourcePath);
        Assert.False(_planner.BuildStagingDryRun(report, _planner.BuildDraftPlan(report, new CleanReinstallOptions { TargetWindowsVersion = "7" })).CanPrepare);
    }
}
