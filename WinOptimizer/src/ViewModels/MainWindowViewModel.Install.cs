using System.Collections.ObjectModel;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using WinOptimizer.Core.Enums;
using WinOptimizer.Core.Models.Reinstall;
using WinOptimizer.Services.Reinstall;

namespace WinOptimizer.ViewModels;

public partial class MainWindowViewModel
{
    [ObservableProperty] private double _progressPercent;
    [ObservableProperty] private string _currentPackName = "";
    [ObservableProperty] private string _packDescription = "";
    [ObservableProperty] private string _totalSizeText = "";
    [ObservableProperty] private string _currentOperation = "";

    public string ArtifactsRoot { get; }
    public ObservableCollection<LogEntry> InstallLog { get; } = [];
    public CleanReinstallArtifactSet? Artifacts { get; private set; }
    public CleanReinstallStagingPlan? StagingPlan { get; private set; }
    public int DownloadedFileCount { get; private set; }

    /// <summary>
    /// The files the chosen install needs: the edition's image files and the language packs of
    /// the chosen language, each checked against the local download folder.
    /// </summary>
    public async Task<WindowsImageVerificationResult> VerifyImagesAsync(WindowsImageManifest manifest)
    {
        var result = new WindowsImageVerificationResult { DownloadRoot = DownloadRoot };
        var (_, files, packs) = CleanReinstallPlanner.SelectImages(manifest, Options);
        // Language packs become image files so one loop checks both kinds; a pack's file name
        // doubles as its Id.
        files.AddRange(packs.Select(p => new WindowsImageFile
        {
            Id = p.FileName, ImageId = p.ImageId, Role = WindowsImageFileRole.LanguagePack, FileName = p.FileName,
            RelativePath = p.RelativePath, Uri = p.Uri, Sha256 = p.Sha256, SizeBytes = p.SizeBytes
        }));
        foreach (var file in files)
        {
            // Manifest paths use backslashes, turned into this platform's separator under
            // DownloadRoot.
            var status = new WindowsImageFileStatus
            {
                File = file,
                SourceUri = file.Uri,
                LocalPath = Path.Combine(DownloadRoot, file.RelativePath.Replace('\\', Path.DirectorySeparatorChar))
            };
            status.Exists = File.Exists(status.LocalPath);
            if (status.Exists)
            {
                status.ActualSizeBytes = new FileInfo(status.LocalPath).Length;
                status.SizeMatches = status.ActualSizeBytes == file.SizeBytes;
                // The hash is read only for a file of the right size, sparing a full read of a
                // wrong file.
                if (status.SizeMatches)
                {
                    status.ActualSha256 = await WindowsImageDownloadVerifier.ComputeSha256Async(status.LocalPath, file.FileName);
                    // Hex digits may differ in case, so the comparison ignores case.
                    status.HashMatches = status.ActualSha256.Equals(file.Sha256, StringComparison.OrdinalIgnoreCase);
                }
            }
            // A file is reused only when it exists with the expected size and hash.
            status.NeedsDownload = !(status.Exists && status.SizeMatches && status.HashMatches);
            result.Files.Add(status);
        }
        return result;
    }

    private async Task StartDownloadOrPhase1Async()
    {
        // With downloads turned off or no manifest, phase 1 starts straight away.
        if (Settings.CleanReinstallFeatureFlags.EnableWindowsImageDownload && Manifest is not null)
        {
            try
            {
                var verification = await VerifyImagesAsync(Manifest);
                if (verification.Files.Any(f => f.NeedsDownload))
                {
                    // The download goes on into phase 1 itself, hence the return.
                    await DownloadImagesAsync(verification);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Retry starts from verification again, so files already downloaded and matching
                // are kept.
                ShowError(AppScreen.LanguagePackDownload, ex, StartDownloadOrPhase1Async);
                return;
            }
        }
        await RunInstallPhase1Async();
    }

    private async Task DownloadImagesAsync(WindowsImageVerificationResult verification)
    {
        CurrentScreen = AppScreen.LanguagePackDownload;
        // Only files that failed the check are fetched; progress is weighed by size.
        var pending = verification.Files.Where(f => f.NeedsDownload).ToList();
        var total = pending.Sum(f => f.File.SizeBytes);
        long done = 0;
        ProgressPercent = 0;
        TotalSizeText = FormatSize(total);
        try
        {
            foreach (var status in pending)
            {
                CurrentPackName = status.File.FileName;
                PackDescription = RoleText(status.File.Role);
                Directory.CreateDirectory(Path.GetDirectoryName(status.LocalPath)!);
                // Each file is checked against its manifest hash and size, with two hours allowed
                // and no cancelling.
                await VerifiedPackageDownloader.DownloadAsync(_http, status.SourceUri, status.LocalPath, status.File.Sha256,
                    status.File.SizeBytes, status.File.SizeBytes, TimeSpan.FromHours(2), CancellationToken.None);
                status.Downloaded = true;
                // A non-zero count makes the download count as a completed stage later.
                DownloadedFileCount++;
                done += status.File.SizeBytes;
                // A zero total shows 100 instead of dividing by zero; 3 GB done of 4 GB gives 75.
                ProgressPercent = total == 0 ? 100 : done * 100.0 / total;
            }
        }
        catch (Exception ex)
        {
            // A failure part-way keeps the files finished so far for the retry.
            ShowError(AppScreen.LanguagePackDownload, ex, StartDownloadOrPhase1Async);
            return;
        }
        await RunInstallPhase1Async();
    }

    /// <summary>
    /// Prepares the reinstall as a draft, one logged step at a time; nothing on the PC changes.
    /// </summary>
    private async Task RunInstallPhase1Async()
    {
        CurrentScreen = AppScreen.InstallPhase1;
        InstallLog.Clear();
        ProgressPercent = 0;
        // Must equal the number of Done calls below, so the last step reaches 100.
        const int steps = 6;
        var step = 0;
        // Each step adds one sixth, e.g. the third gives 50, then fades its entry in over four 40
        // ms frames.
        async Task Done(string icon, string text, string color)
        {
            ProgressPercent = ++step * 100.0 / steps;
            var entry = new LogEntry { Icon = icon, Text = text, IconBrush = new SolidColorBrush(Color.Parse(color)) };
            InstallLog.Add(entry);
            for (var i = 1; i <= 4; i++)
            {
                entry.Opacity = i / 4.0;
                await Task.Delay(40);
            }
        }
        // ok marks a passed step, warn one that raised a concern; neither stops the run.
        const string ok = "#17B26A", warn = "#F79009";
        try
        {
            CurrentOperation = T("Складаю план", "Составляю план", "Building the plan", "Tworzę plan", "Sestavuji plán");
            // Reached only after Confirm, whose CanStart needs a Report; Manifest is set in the
            // same analysis.
            var plan = _planner.BuildDraftPlan(Report!, Options);
            await Done("✓", T("Чернетка плану: кроків ", "Черновик плана: шагов ", "Draft plan: steps ", "Plan roboczy: kroki ", "Koncept plánu: kroků ")
                + plan.Steps.Count, plan.BlockerCount == 0 ? ok : warn);

            CurrentOperation = T("Записую файли чернетки", "Записываю файлы черновика", "Writing the draft files", "Zapisuję pliki robocze", "Zapisuji soubory konceptu");
            // Each plan gets its own folder, named by its OperationId, under ArtifactsRoot.
            Artifacts = await _planner.WriteDraftArtifactsAsync(plan, Path.Combine(ArtifactsRoot, plan.OperationId));
            await Done("✓", T("Файли чернетки: ", "Файлы черновика: ", "Draft files: ", "Pliki robocze: ", "Soubory konceptu: ") + Artifacts.RootDirectory,
                Artifacts.Validation.IsValid ? ok : warn);

            CurrentOperation = T("Перевіряю підпис переліку Windows", "Проверяю подпись списка Windows", "Checking the Windows list signature",
                "Sprawdzam podpis listy Windows", "Ověřuji podpis seznamu Windows");
            // The manifest's trust is checked again, and the returned copy is used for the
            // remaining steps.
            var manifest = await _trust.LoadTrustedForStagingAsync(Manifest!);
            await Done("✓", T("Перелік Windows підписано: ", "Список Windows подписан: ", "Signed Windows list: ", "Podpisana lista Windows: ", "Podepsaný seznam Windows: ")
                + manifest.Version + " " + manifest.Build, ok);

            CurrentOperation = T("Перевіряю образи", "Проверяю образы", "Checking the images", "Sprawdzam obrazy", "Kontroluji obrazy");
            // Files are checked against the re-checked manifest; a missing one warns rather than
            // stops.
            var verification = await VerifyImagesAsync(manifest);
            var missing = verification.Files.Where(f => f.NeedsDownload).Select(f => f.File.FileName).ToList();
            await Done(missing.Count == 0 ? "✓" : "!", missing.Count == 0
                ? T("Образи перевірено: ", "Образы проверены: ", "Images verified: ", "Obrazy sprawdzone: ", "Obrazy ověřeny: ") + verification.Files.Count
                : T("Бракує образу: ", "Не хватает образа: ", "Image missing: ", "Brak obrazu: ", "Chybí obraz: ") + string.Join(", ", missing),
                missing.Count == 0 ? ok : warn);

            CurrentOperation = T("Пробний запуск підготовки", "Пробный запуск подготовки", "Staging dry run", "Próbne przygotowanie", "Zkušební příprava");
            StagingPlan = _planner.BuildStagingDryRun(Report!, plan, Artifacts, manifest, verification);
            await Done(StagingPlan.CanPrepare ? "✓" : "!", T("Пробний запуск: файлів ", "Пробный запуск: файлов ", "Dry run: files ", "Próba: pliki ", "Zkouška: souborů ")
                + StagingPlan.Files.Count + " · " + StagingPlan.Reason, StagingPlan.CanPrepare ? ok : warn);

            CurrentOperation = T("Повторно перевіряю образи", "Повторно проверяю образы", "Re-checking the images", "Ponownie sprawdzam obrazy", "Znovu kontroluji obrazy");
            // Hashes are taken again right before staging; a non-empty result is itself the
            // warning text.
            var integrity = await WindowsImageStagingIntegrity.VerifyAsync(StagingPlan.Files);
            await Done(integrity.Length == 0 ? "✓" : "!", integrity.Length == 0
                ? T("Образи не змінилися", "Образы не изменились", "The images are unchanged", "Obrazy się nie zmieniły", "Obrazy se nezměnily")
                : integrity, integrity.Length == 0 ? ok : warn);
        }
        catch (Exception ex)
        {
            // Retry reruns all six steps from the start.
            ShowError(AppScreen.InstallPhase1, ex, RunInstallPhase1Async);
            return;
        }
        ShowAppInstallation();
    }

    private string RoleText(WindowsImageFileRole role) => role switch
    {
        WindowsImageFileRole.LanguagePack => T("Мовний пакет", "Языковой пакет", "Language pack", "Pakiet językowy", "Jazykový balíček"),
        WindowsImageFileRole.InstallImage => T("Образ Windows", "Образ Windows", "Windows image", "Obraz Windows", "Obraz Windows"),
        _ => T("Завантажувальний файл", "Загрузочный файл", "Boot file", "Plik rozruchowy", "Zaváděcí soubor")
    };

    /// <summary>
    /// Binary units: 1536 bytes shows as 1.5 KB and 3 × 1024³ bytes as 3.0 GB.
    /// </summary>
    private static string FormatSize(long bytes) => bytes >= 1024L * 1024 * 1024
        ? $"{bytes / (1024d * 1024 * 1024):0.0} GB"
        : bytes >= 1024 * 1024 ? $"{bytes / (1024d * 1024):0.0} MB" : $"{bytes / 1024d:0.0} KB";

    public string FormatEtaText(double seconds)
    {
        // Negative estimates read ~0 s; from 60 s whole minutes are shown, rounded down, so 119 s
        // reads ~1 min.
        var s = Math.Max(0, (int)Math.Round(seconds));
        return s >= 60
            ? $"~{s / 60} " + T("хв", "мин", "min", "min", "min")
            : $"~{s} " + T("с", "с", "sec", "s", "s");
    }

    // ── Texts of the download and install screens ──

    private string DownloadStatusText => T("Завантажую файли Windows", "Загружаю файлы Windows", "Downloading Windows files",
        "Pobieram pliki Windows", "Stahuji soubory Windows");
    public string SoftwareName => Options.TargetWindowsDisplayName;
    public string SizeLabel => T("Розмір", "Размер", "Size", "Rozmiar", "Velikost");
    public string ProcessingLabel => T("Залишилось", "Осталось", "Remaining", "Pozostało", "Zbývá");

    public string UpdateStageText => T("Підготовка", "Подготовка", "Preparing", "Przygotowanie", "Příprava");
    public string StatusTitle => T("Готую переустановку", "Готовлю переустановку", "Preparing the reinstall", "Przygotowuję reinstalację", "Připravuji přeinstalaci");
    public string StatusSubtitle => T("План, файли та перевірка образів — без змін на цьому ПК.", "План, файлы и проверка образов — без изменений на этом ПК.",
        "Plan, files and image checks — without changing this PC.", "Plan, pliki i sprawdzenie obrazów — bez zmian na tym komputerze.",
        "Plán, soubory a kontrola obrazů — bez změn na tomto počítači.");
    public string SetupModeTitle => T("Режим чернетки · цей ПК не змінюється", "Режим черновика · этот ПК не меняется",
        "Draft mode · this PC is not changed", "Tryb roboczy · ten komputer nie jest zmieniany", "Režim konceptu · tento počítač se nemění");
    public string RecentActivityTitle => T("Останні дії", "Последние действия", "Recent activity", "Ostatnie działania", "Poslední činnost");
    public string LoadingStatus => T("Працюю…", "Работаю…", "Working…", "Pracuję…", "Pracuji…");
    public string ElapsedLabel => T("МИНУЛО", "ПРОШЛО", "ELAPSED", "UPŁYNĘŁO", "UPLYNULO");
    public string EtaLabel => T("ЗАЛИШИЛОСЬ", "ОСТАЛОСЬ", "REMAINING", "POZOSTAŁO", "ZBÝVÁ");
}
