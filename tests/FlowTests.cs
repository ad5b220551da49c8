using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using WinOptimizer.ViewModels;
using WinOptimizer.Views;
using WinOptimizer.Views.Screens;
using Xunit;

namespace WinFlow.Tests;

/// <summary>
/// The screens behind the licence check, begun as the tests begin them: by starting the analysis.
/// </summary>
public class FlowTests
{
    private static (MainWindowViewModel Vm, MainWindow Window) Open(TestMachine machine, string language = "en", bool download = true)
    {
        var vm = machine.CreateViewModel(download);
        var window = new MainWindow { DataContext = vm };
        window.Show();
        vm.SelectLanguageCommand.Execute(language);
        return (vm, window);
    }

    [AvaloniaFact]
    public async Task ActivationRefusesAnIncompleteCodeAndShowsTheServersRefusal()
    {
        using var machine = new TestMachine();
        var (vm, window) = Open(machine);
        vm.ActivationCode = "12-34-5";
        Assert.False(vm.CanActivate);
        await vm.ActivateCommand.ExecuteAsync(null);
        Assert.Empty(machine.Cdn.Requested);

        machine.Cdn.Override = _ => new HttpResponseMessage(HttpStatusCode.Forbidden)
        {
            Content = JsonContent.Create(new { accepted = false, isProOrOwner = true, message = "Unknown code." })
        };
        vm.ActivationCode = "12-34-56-78-90-12";
        Assert.True(vm.CanActivate);
        await vm.ActivateCommand.ExecuteAsync(null);
        Assert.Equal(["/api/activate"], machine.Cdn.Requested);
        Assert.Equal("The code was not accepted.", vm.ActivationMessage);
        Assert.True(vm.HasActivationMessage);
        Assert.False(vm.MainMenu.IsProOrOwner);
        Assert.IsType<ActivationScreen>(window.Content);
    }

    [AvaloniaFact]
    public async Task AnalysisShowsMainWithTheMachinesWindowsBadgesAndAllowedChoices()
    {
        using var machine = new TestMachine();
        var (vm, window) = Open(machine);
        var shown = new List<string>();
        vm.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(vm.StatusText)) shown.Add(vm.StatusText); };
        await vm.StartAnalysisAsync();

        Assert.Contains("Checking network drivers…", shown);
        Assert.Contains("Loading the Windows image list…", shown);
        Assert.IsType<MainScreen>(window.Content);
        Assert.Equal("Microsoft Windows 10 Pro", vm.SystemName);
        Assert.Equal("Professional", vm.EditionBadgeText);
        Assert.Equal("Ready", vm.HealthBadgeText);
        Assert.Equal(["Windows 10 Home", "Windows 10 Pro", "Windows 11 Home", "Windows 11 Pro"], vm.InstallChoices.Select(c => c.DisplayName));
        Assert.Equal("Windows 10 Pro", vm.SelectedInstallChoice!.DisplayName);
        Assert.True(vm.CanStart);
        vm.ToggleInstallPickerCommand.Execute(null);
        Assert.True(vm.IsInstallPickerOpen);
        vm.SelectedInstallChoice = vm.InstallChoices[3];
        Assert.Equal("Windows 11 Pro", vm.InstallTitle);
        Assert.NotNull(window.CaptureRenderedFrame());

        // Windows 11 needs UEFI, and Windows 7 may only stay on 7.
        machine.Machine["firmware"] = "Legacy";
        machine.Machine["os"]!["caption"] = "Microsoft Windows 7 Professional";
        machine.Write();
        await vm.StartAnalysisAsync();
        Assert.Empty(vm.InstallChoices);
        Assert.False(vm.CanStart);
    }

    [AvaloniaFact]
    public async Task WarningCardRemovesTheAntivirusThenShowsTheNextWarningAndBlockersKeepStartOff()
    {
        using var machine = new TestMachine(m => m["secureBoot"] = false);
        var (vm, _) = Open(machine);
        await vm.StartAnalysisAsync();
        Assert.Equal("Antivirus found: Avast Free Antivirus", vm.WarningTitle);

        await vm.WarningPrimaryCommand.ExecuteAsync(null);
        Assert.True(vm.Antiviruses.Single().IsRemoved);
        Assert.Empty(machine.State["antivirus"]!.AsArray().Where(a => a!["displayName"]!.GetValue<string>().StartsWith("Avast")));
        Assert.StartsWith("Secure Boot is off.", vm.WarningMessage);
        Assert.True(vm.ShowWarningSecondaryAction);
        vm.WarningSecondaryCommand.Execute(null);
        Assert.False(vm.ShowWarning);

        machine.Machine["bitLocker"] = "On";
        machine.Machine["antivirus"] = new JsonArray();
        machine.Write();
        await vm.StartAnalysisAsync();
        Assert.False(vm.CanStart);
        Assert.False(vm.ShowWarningSecondaryAction);
        Assert.StartsWith("BitLocker", vm.WarningMessage);
        machine.Machine["bitLocker"] = "Off";
        machine.Write();
        await vm.WarningPrimaryCommand.ExecuteAsync(null);
        Assert.True(vm.CanStart);
    }

    [AvaloniaFact]
    public async Task ConfirmationOpensCancelsAndConfirmWritesOptions_FailingAnalysisOpensErrorAndRetryRunsIt()
    {
        using var machine = new TestMachine();
        var (vm, window) = Open(machine, download: false);
        File.WriteAllText(machine.StatePath, "broken");
        await vm.StartAnalysisAsync();
        Assert.IsType<ErrorScreen>(window.Content);
        Assert.Equal("The PC could not be analysed", vm.Title);
        machine.Write();
        await vm.RetryCommand.ExecuteAsync(null);
        Assert.IsType<MainScreen>(window.Content);

        vm.StartCommand.Execute(null);
        Assert.True(vm.IsConfirmationOpen);
        vm.CancelConfirmationCommand.Execute(null);
        Assert.False(vm.IsConfirmationOpen);
        Assert.False(vm.Options.DestructiveActionConfirmed);
        vm.StartCommand.Execute(null);
        await vm.ConfirmCommand.ExecuteAsync(null);
        Assert.Equal("win10-pro", vm.Options.Edition);
        Assert.Equal("10", vm.Options.TargetWindowsVersion);
        Assert.Equal("Windows 10 Pro", vm.Options.TargetWindowsDisplayName);
        Assert.Equal("x64", vm.Options.TargetArchitecture);
        Assert.True(vm.Options.DestructiveActionConfirmed);
        Assert.IsType<AppInstallationScreen>(window.Content);
    }

    [AvaloniaFact]
    public async Task DownloadFetchesOnlyMissingOrWrongFilesThenInstallPhase1LogsEachStepAndStagesThem()
    {
        using var machine = new TestMachine();
        var (vm, window) = Open(machine, "uk");
        await vm.StartAnalysisAsync();
        vm.SelectedInstallChoice = vm.InstallChoices.Single(c => c.DisplayName == "Windows 11 Pro");
        Assert.True(vm.SelectedInstallChoice.UsesBaseLanguageFallback);
        var bootSdi = Path.Combine(vm.DownloadRoot, "win11-x64", "boot", "boot.sdi");
        Directory.CreateDirectory(Path.GetDirectoryName(bootSdi)!);
        File.WriteAllBytes(bootSdi, CdnHandler.Content("win11-x64/boot/boot.sdi", 256 * 1024));
        var bootWim = Path.Combine(vm.DownloadRoot, "win11-x64", "sources", "boot.wim");
        Directory.CreateDirectory(Path.GetDirectoryName(bootWim)!);
        File.WriteAllBytes(bootWim, new byte[1024 * 1024]);

        vm.StartCommand.Execute(null);
        await vm.ConfirmCommand.ExecuteAsync(null);

        Assert.Equal(["/windows/win11-x64/sources/install.wim", "/windows/win11-x64/sources/boot.wim",
            "/windows/win11-x64/langpacks/Microsoft-Windows-Client-Language-Pack_x64_uk-ua.cab"],
            machine.Cdn.Requested.Where(p => !p.EndsWith("manifest.signed.json")));
        Assert.IsType<AppInstallationScreen>(window.Content);
        Assert.Equal(6, vm.InstallLog.Count);
        Assert.All(vm.InstallLog, e => Assert.Equal(1.0, e.Opacity));
        Assert.Equal(100, vm.ProgressPercent);
        Assert.Equal("Образи не змінилися", vm.InstallLog[^1].Text);
        Assert.True(File.Exists(vm.Artifacts!.UnattendPath));
        var images = vm.StagingPlan!.Files.Where(f => f.IsManifestImage).ToList();
        Assert.Equal(4, images.Count);
        Assert.All(images, f => Assert.StartsWith(vm.DownloadRoot, f.SourcePath));

        // A second run finds everything in place.
        machine.Cdn.Requested.Clear();
        Assert.DoesNotContain(await vm.VerifyImagesAsync(vm.Manifest!).ContinueWith(t => t.Result.Files), f => f.NeedsDownload);
    }

    [AvaloniaFact]
    public async Task AppsInstallOneByOneAFailedAppDoesNotStopTheRestAndCompletedShowsTheSession()
    {
        using var machine = new TestMachine(m => m["wingetSource"]!.AsArray().RemoveAt(0));
        var (vm, window) = Open(machine, download: false);
        await vm.StartAnalysisAsync();
        await vm.WarningPrimaryCommand.ExecuteAsync(null);
        vm.StartCommand.Execute(null);
        await vm.ConfirmCommand.ExecuteAsync(null);

        foreach (var app in vm.AvailableApps)
            app.IsSelected = false;
        await vm.InstallSelectedAppsCommand.ExecuteAsync(null);
        Assert.Equal("Select at least one app.", vm.AppInstallNoticeText);
        Assert.IsType<AppInstallationScreen>(window.Content);

        var chrome = vm.AvailableApps.Single(a => a.Data.Id == "chrome");
        var sevenZip = vm.AvailableApps.Single(a => a.Data.Id == "7zip");
        var vlc = vm.AvailableApps.Single(a => a.Data.Id == "vlc");
        chrome.IsSelected = sevenZip.IsSelected = vlc.IsSelected = true;
        vm.RefreshAppSelectionText();
        Assert.Equal("3/15", vm.AppSelectionCountText);
        await vm.InstallSelectedAppsCommand.ExecuteAsync(null);

        Assert.Equal("✗ Failed", chrome.Status);
        Assert.Equal("✓ Installed", sevenZip.Status);
        Assert.Equal("✓ Installed", vlc.Status);
        Assert.Equal(["7zip.7zip", "VideoLAN.VLC"], machine.State["installedPackages"]!.AsArray().Select(p => p!.GetValue<string>()));
        Assert.IsType<CompletedScreen>(window.Content);
        var summary = vm.Modules.CompletedActions;
        Assert.Equal("2", summary.StatAppliedValue);
        Assert.Equal("1", summary.StatRemovedValue);
        Assert.Equal("5/6", summary.StatModulesValue);
        Assert.True(vm.ShowLogEntry);

        vm.CloseAppCommand.Execute(null);
        Assert.False(window.IsVisible);
    }

    [AvaloniaFact]
    public async Task SkippingAppsOpensCompleted()
    {
        using var machine = new TestMachine();
        var (vm, window) = Open(machine, download: false);
        await vm.StartAnalysisAsync();
        vm.StartCommand.Execute(null);
        await vm.ConfirmCommand.ExecuteAsync(null);
        vm.AppInstallSecondaryCommand.Execute(null);
        Assert.IsType<CompletedScreen>(window.Content);
        Assert.Equal("0", vm.Modules.CompletedActions.StatAppliedValue);
    }
}
