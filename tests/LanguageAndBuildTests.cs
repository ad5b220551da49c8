using Avalonia.Headless.XUnit;
using WinOptimizer.Core.Models.Reinstall;
using WinOptimizer.Services.Reinstall;
using WinOptimizer.Views;
using WinOptimizer.Views.Screens;
using Xunit;

namespace WinFlow.Tests;

public class LanguageAndBuildTests
{
    [AvaloniaFact]
    public void ProgramStartsOnLanguageScreenAndChoosingUkrainianOpensActivationInUkrainian()
    {
        using var machine = new TestMachine();
        var vm = machine.CreateViewModel();
        var window = new MainWindow { DataContext = vm };
        window.Show();
        Assert.IsType<LanguageScreen>(window.Content);

        vm.SelectLanguageCommand.Execute("uk");

        Assert.IsType<ActivationScreen>(window.Content);
        Assert.Equal("Активуйте Flow", vm.Title);
        Assert.Equal("Активувати", vm.ActivateButtonText);
        Assert.Equal("uk-UA", vm.Options.Language);
        Assert.Equal("uk-UA", vm.Options.KeyboardLayout);
        vm.SelectLanguageCommand.Execute("cs");
        Assert.Equal("Aktivujte Flow", vm.Title);
        Assert.Equal("cs-CZ", vm.Options.Language);
    }

    [Fact]
    public async Task StagingIntegrityPassesMatchesSkipsMissingOptionalAndReportsEachFault()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var good = Path.Combine(folder, "install.wim");
        await File.WriteAllTextAsync(good, "image");
        var sha = await WindowsImageDownloadVerifier.ComputeSha256Async(good, "install.wim");
        CleanReinstallStagingFile File_(string path, string sha256, bool required = true) => new()
        {
            SourcePath = path, ExpectedSha256 = sha256, Required = required, IsManifestImage = true, DestinationRelativePath = Path.GetFileName(path)
        };
        var missing = Path.Combine(folder, "boot.wim");

        Assert.Equal("", await WindowsImageStagingIntegrity.VerifyAsync([File_(good, sha.ToUpperInvariant()), File_(missing, sha, required: false)]));
        Assert.StartsWith("Required Windows image is missing", await WindowsImageStagingIntegrity.VerifyAsync([File_(missing, sha)]));
        Assert.StartsWith("Windows image has no valid SHA-256", await WindowsImageStagingIntegrity.VerifyAsync([File_(good, "abc")]));
        await File.WriteAllTextAsync(good, "changed");
        Assert.StartsWith("Windows image changed before staging", await WindowsImageStagingIntegrity.VerifyAsync([File_(good, sha)]));
        Directory.Delete(folder, true);
    }
}
