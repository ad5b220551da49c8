using System.Collections.ObjectModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WinOptimizer.Core.Enums;
using WinOptimizer.Core.Models.Reinstall;
using WinOptimizer.Services.Analysis;

namespace WinOptimizer.ViewModels;

public partial class MainWindowViewModel
{
    [ObservableProperty] private string _analysisStatus = "";
    [ObservableProperty] private bool _isInstallPickerOpen;
    [ObservableProperty] private bool _isConfirmationOpen;
    [ObservableProperty] private WindowsInstallChoice? _selectedInstallChoice;

    // Issues the user chose to continue past, by code.
    private readonly HashSet<string> _dismissedIssues = [];

    /// <summary>
    /// StatusText depends on the analysis status, so its change is raised too.
    /// </summary>
    partial void OnAnalysisStatusChanged(string value) => OnPropertyChanged(nameof(StatusText));

    public CleanReinstallSystemReport? Report { get; private set; }
    public WindowsImageManifest? Manifest { get; private set; }
    public ObservableCollection<AntivirusItemViewModel> Antiviruses { get; } = [];
    public ObservableCollection<WindowsInstallChoice> InstallChoices { get; } = [];

    /// <summary>
    /// Runs the analysis, the antivirus detection and the manifest load; called after the licence
    /// server accepts a code (tests call it directly, as they begin behind the check).
    /// </summary>
    public async Task StartAnalysisAsync()
    {
        // Results are stored only after all three loads succeed, so a failure keeps the previous
        // report, manifest and lists.
        CurrentScreen = AppScreen.Analyzing;
        AnalysisStatus = T("Запускаю аналіз…", "Запускаю анализ…", "Starting the analysis…", "Rozpoczynam analizę…", "Spouštím analýzu…");
        try
        {
            // Messages may arrive off the UI thread, so each is posted to it.
            var report = await _planner.AnalyzeAsync(Options, message => Dispatcher.UIThread.Post(() => AnalysisStatus = message));
            AnalysisStatus = T("Шукаю антивіруси…", "Ищу антивирусы…", "Looking for antivirus products…", "Szukam programów antywirusowych…", "Hledám antiviry…");
            var antiviruses = await AntivirusDetector.DetectAsync();
            AnalysisStatus = T("Завантажую перелік Windows…", "Загружаю список Windows…", "Loading the Windows image list…", "Wczytuję listę Windows…", "Načítám seznam Windows…");
            // Only the configured list address is given; the trusted manifest that comes back is
            // the one kept.
            var manifest = await _trust.LoadTrustedForStagingAsync(new WindowsImageManifest
            {
                Source = new WindowsImageSource { Type = WindowsImageSourceType.VpsCdn, ManifestUri = Settings.ImageManifestUri, IsConfigured = true }
            });

            Report = report;
            Manifest = manifest;
            Antiviruses.Clear();
            foreach (var antivirus in antiviruses)
                Antiviruses.Add(new AntivirusItemViewModel(antivirus));
            // A fresh analysis forgets earlier dismissals, so every warning is shown again.
            _dismissedIssues.Clear();
            BuildInstallChoices();
            CurrentScreen = AppScreen.Main;
        }
        catch (Exception ex)
        {
            ShowError(AppScreen.Analyzing, ex, StartAnalysisAsync);
        }
    }

    /// <summary>
    /// Lists every edition the policy allows from the current Windows; incompatible ones stay
    /// listed with a reason but are never selected, and with none compatible the selection is null.
    /// </summary>
    private void BuildInstallChoices()
    {
        InstallChoices.Clear();
        var report = Report!;
        var currentFamily = WindowsTargetVersionPolicy.DetectCurrentFamily(report.WindowsCaption, report.WindowsVersion, report.WindowsBuild);
        foreach (var edition in Manifest!.Editions)
        {
            if (!WindowsTargetVersionPolicy.IsAllowed(report.WindowsCaption, report.WindowsVersion, report.WindowsBuild, edition.DisplayName))
                continue;
            var version = WindowsTargetVersionPolicy.DetectTargetFamily(edition.DisplayName);
            // The language is native when the manifest supports it, or covered by a pack for this
            // edition; both compare ignoring case.
            var nativeLanguage = Manifest.SupportedLanguages.Contains(Options.Language, StringComparer.OrdinalIgnoreCase);
            var hasPack = Manifest.LanguagePacks.Any(p => p.ImageId == edition.ImageId
                && p.LanguageTag.Equals(Options.Language, StringComparison.OrdinalIgnoreCase));
            var choice = new WindowsInstallChoice
            {
                Id = edition.Id,
                DisplayName = edition.DisplayName,
                ShortDisplayName = edition.DisplayName,
                EditionId = edition.Id,
                Version = version,
                Architecture = edition.Architecture,
                DefaultLanguage = edition.DefaultLanguage,
                IsAvailableInManifest = true,
                // Windows 11 starts only from UEFI firmware.
                IsBootCompatible = version != "11" || report.FirmwareMode == FirmwareMode.Uefi,
                IsLanguageCompatible = nativeLanguage || hasPack,
                UsesBaseLanguageFallback = !nativeLanguage && hasPack,
                IsRecommended = version == currentFamily || edition.IsDefault
            };
            // The detail names the first problem, boot before language; a usable choice shows its
            // architecture and language, plus a pack note.
            choice.Detail = !choice.IsBootCompatible
                ? T("Потрібна прошивка UEFI", "Нужна прошивка UEFI", "Needs UEFI firmware", "Wymaga firmware UEFI", "Vyžaduje firmware UEFI")
                : !choice.IsLanguageCompatible
                    ? T("Немає вашої мови", "Нет вашего языка", "Your language is not available", "Brak Twojego języka", "Váš jazyk není k dispozici")
                    : $"{choice.Architecture} · {Options.Language}" + (choice.UsesBaseLanguageFallback
                        ? T(" (мовний пакет)", " (языковой пакет)", " (language pack)", " (pakiet językowy)", " (jazykový balíček)") : "");
            InstallChoices.Add(choice);
        }

        // Among the recommended, the current family and then the current edition (its caption's
        // last word, such as Pro) come first.
        SelectedInstallChoice = InstallChoices.Where(IsCompatible)
            .OrderByDescending(c => c.IsRecommended)
            .ThenByDescending(c => c.Version == currentFamily)
            .ThenByDescending(c => report.WindowsCaption.EndsWith(c.DisplayName.Split(' ').Last(), StringComparison.OrdinalIgnoreCase))
            .FirstOrDefault();
    }

    private static bool IsCompatible(WindowsInstallChoice choice) => choice.IsBootCompatible && choice.IsLanguageCompatible;

    /// <summary>
    /// These texts and CanStart derive from the selection, so their changes are raised here.
    /// </summary>
    partial void OnSelectedInstallChoiceChanged(WindowsInstallChoice? value)
    {
        foreach (var name in new[] { nameof(InstallTitle), nameof(InstallDescription), nameof(InstallHint), nameof(CanStart), nameof(ConfirmationMessage) })
            OnPropertyChanged(name);
    }

    [RelayCommand]
    private void ToggleInstallPicker() => IsInstallPickerOpen = !IsInstallPickerOpen;

    /// <summary>
    /// A Blocked report disables Start even with a compatible choice; a missing report does too.
    /// </summary>
    public bool CanStart => Report is not null && Report.Readiness != CleanReinstallReadiness.Blocked
        && SelectedInstallChoice is { } choice && IsCompatible(choice);

    [RelayCommand]
    private void Start()
    {
        if (CanStart)
            IsConfirmationOpen = true;
    }

    [RelayCommand]
    private void CancelConfirmation() => IsConfirmationOpen = false;

    [RelayCommand]
    private async Task ConfirmAsync()
    {
        // Checked again because the selection can change while the dialog is open.
        if (!CanStart)
            return;
        var choice = SelectedInstallChoice!;
        // The planner and image selection read Options, so the choice is copied in before any
        // download.
        Options.Edition = choice.EditionId;
        Options.TargetWindowsVersion = choice.Version;
        Options.TargetWindowsDisplayName = choice.DisplayName;
        Options.TargetArchitecture = choice.Architecture;
        // Set only here, after the user confirmed the dialog.
        Options.DestructiveActionConfirmed = true;
        IsConfirmationOpen = false;
        await StartDownloadOrPhase1Async();
    }

    // ── Warning card: each antivirus in turn, then each blocker or warning of the report ──

    private AntivirusItemViewModel? CurrentAntivirus => Antiviruses.FirstOrDefault(a => !a.IsRemoved && !_dismissedIssues.Contains("av:" + a.DisplayName));

    /// <summary>
    /// Info items never show; only non-blocking codes enter the dismissed set, so a blocker stays
    /// until an analysis no longer reports it.
    /// </summary>
    private CleanReinstallIssue? CurrentIssue => Report?.Issues.FirstOrDefault(i =>
        i.Severity != CleanReinstallIssueSeverity.Info && !_dismissedIssues.Contains(i.Code));

    /// <summary>
    /// Antiviruses come first; report issues show once every antivirus is removed or dismissed.
    /// </summary>
    public bool ShowWarning => CurrentAntivirus is not null || CurrentIssue is not null;
    public bool ShowWarningPrimaryAction => ShowWarning;
    /// <summary>
    /// Continue anyway is offered for any antivirus but only for non-blocking issues.
    /// </summary>
    public bool ShowWarningSecondaryAction => CurrentAntivirus is not null || CurrentIssue is { BlocksInstall: false };

    public string WarningTitle => CurrentAntivirus is { } av
        ? T("Знайдено антивірус: ", "Найден антивирус: ", "Antivirus found: ", "Wykryto antywirus: ", "Nalezen antivirus: ") + av.DisplayName
        : CurrentIssue is { } issue
            ? issue.BlocksInstall
                ? T("Це треба виправити", "Это нужно исправить", "This must be fixed", "To trzeba naprawić", "Toto je nutné opravit")
                : T("Зверніть увагу", "Обратите внимание", "Please note", "Zwróć uwagę", "Upozornění")
            : "";

    /// <summary>
    /// While removal runs the text says so; after a failure the error replaces the advice until the
    /// next attempt or dismissal.
    /// </summary>
    public string WarningMessage => CurrentAntivirus is { } av
        ? av.IsRemoving
            ? T("Видаляю…", "Удаляю…", "Removing…", "Usuwam…", "Odebírám…")
            : _antivirusError.Length > 0 ? _antivirusError
            : T("Сторонній антивірус може заважати встановленню. Краще видалити його зараз.",
                "Сторонний антивирус может мешать установке. Лучше удалить его сейчас.",
                "A third-party antivirus can get in the way of the setup. It is best removed now.",
                "Zewnętrzny antywirus może przeszkadzać w instalacji. Najlepiej usunąć go teraz.",
                "Antivirus třetí strany může instalaci překážet. Nejlépe jej odeberte hned.")
        : CurrentIssue is { } issue ? (issue.Message + " " + issue.Recommendation).Trim() : "";

    public string WarningPrimaryText => CurrentAntivirus is not null
        ? T("Видалити", "Удалить", "Remove it", "Usuń", "Odebrat")
        : T("Перевірити знову", "Проверить снова", "Check again", "Sprawdź ponownie", "Zkontrolovat znovu");

    public string WarningSecondaryText => T("Продовжити все одно", "Продолжить всё равно", "Continue anyway", "Kontynuuj mimo to", "Přesto pokračovat");

    /// <summary>
    /// Holds the last removal failure for the current antivirus card.
    /// </summary>
    private string _antivirusError = "";

    [RelayCommand]
    private async Task WarningPrimaryAsync()
    {
        // With no antivirus left, the primary button means Check again and reruns the whole
        // analysis.
        if (CurrentAntivirus is not { } av)
        {
            await StartAnalysisAsync();
            return;
        }
        // An item that cannot be removed leaves the button without effect.
        if (!av.CanRemove)
            return;
        av.IsRemoving = true;
        _antivirusError = "";
        // Refreshed before the await so the card reads Removing while the uninstall runs.
        RefreshWarning();
        var (success, message) = await _appInstaller.UninstallAsync(av.DisplayName);
        if (success)
        {
            // The next antivirus, or the first issue, takes the card at the refresh below.
            av.MarkRemoved();
        }
        else
        {
            av.IsRemoving = false;
            _antivirusError = T("Не вдалося видалити: ", "Не удалось удалить: ", "Could not remove it: ", "Nie udało się usunąć: ", "Nepodařilo se odebrat: ") + message;
        }
        RefreshWarning();
    }

    [RelayCommand]
    private void WarningSecondary()
    {
        // Antivirus names carry an av: prefix to keep them apart from issue codes in the same set;
        // a blocking issue is never added.
        if (CurrentAntivirus is { } av)
            _dismissedIssues.Add("av:" + av.DisplayName);
        else if (CurrentIssue is { BlocksInstall: false } issue)
            _dismissedIssues.Add(issue.Code);
        _antivirusError = "";
        RefreshWarning();
    }

    /// <summary>
    /// An empty name tells bindings every property changed, since all warning texts follow the
    /// current item.
    /// </summary>
    private void RefreshWarning() => OnPropertyChanged(string.Empty);

    // ── Texts of the Main screen ──

    private string MainStatusText => T("Аналіз завершено", "Анализ завершён", "Analysis complete", "Analiza zakończona", "Analýza dokončena");

    /// <summary>
    /// With no report the default arm applies, as for any readiness but Blocked.
    /// </summary>
    private string MainMascotMessage => Report?.Readiness switch
    {
        CleanReinstallReadiness.Blocked => T("Спершу виправимо те, що заважає.", "Сначала исправим то, что мешает.",
            "Let's fix what stands in the way first.", "Najpierw naprawmy to, co przeszkadza.", "Nejdřív opravíme, co brání."),
        _ => T("Оберіть Windows і натисніть «Почати».", "Выберите Windows и нажмите «Начать».",
            "Pick your Windows and press Start.", "Wybierz Windows i naciśnij Start.", "Vyberte Windows a stiskněte Začít.")
    };

    /// <summary>
    /// With no report yet this reads as blocked.
    /// </summary>
    public string HeadlineText => Report?.Readiness switch
    {
        CleanReinstallReadiness.Ready => T("ПК готовий до чистої переустановки", "ПК готов к чистой переустановке",
            "Your PC is ready for a clean reinstall", "Komputer jest gotowy do czystej reinstalacji", "Počítač je připraven k čisté přeinstalaci"),
        CleanReinstallReadiness.NeedsAttention => T("Майже готово", "Почти готово", "Almost ready", "Prawie gotowe", "Téměř připraveno"),
        _ => T("Переустановку поки заблоковано", "Переустановка пока заблокирована", "The reinstall is blocked for now",
            "Reinstalacja jest na razie zablokowana", "Přeinstalace je zatím zablokována")
    };

    public string SubheadlineText => T("Flow перевірив Windows, диски, прошивку та мережу.", "Flow проверил Windows, диски, прошивку и сеть.",
        "Flow checked Windows, disks, firmware and network.", "Flow sprawdził Windows, dyski, firmware i sieć.", "Flow zkontroloval Windows, disky, firmware a síť.");

    public string SystemLabel => T("Цей ПК", "Этот ПК", "This PC", "Ten komputer", "Tento počítač");
    public string SystemName => Report?.WindowsCaption ?? "";
    public string SystemDetails => Report is { } r
        ? $"{r.WindowsVersion} · {T("збірка", "сборка", "build", "kompilacja", "sestavení")} {r.WindowsBuild} · {r.OperatingSystemArchitecture} · {r.FirmwareMode}"
        : "";
    /// <summary>
    /// Trim removes leading spaces left by an empty manufacturer.
    /// </summary>
    public string SystemSummary => Report is { } r
        ? $"{r.ComputerManufacturer} {r.ComputerModel} · {r.ProcessorName}".Trim()
        : "";
    public string EditionBadgeText => Report?.WindowsEdition ?? "";

    /// <summary>
    /// Also reads Blocked when no report exists yet.
    /// </summary>
    public string HealthBadgeText => Report?.Readiness switch
    {
        CleanReinstallReadiness.Ready => T("Готово", "Готово", "Ready", "Gotowe", "Připraveno"),
        CleanReinstallReadiness.NeedsAttention => T("Потребує уваги", "Требует внимания", "Needs attention", "Wymaga uwagi", "Vyžaduje pozornost"),
        _ => T("Заблоковано", "Заблокировано", "Blocked", "Zablokowane", "Zablokováno")
    };

    /// <summary>
    /// An issue that both blocks and is a warning is counted in both totals.
    /// </summary>
    public string BadgeHint => Report is { } r
        ? T("Блокери: ", "Блокеры: ", "Blockers: ", "Blokady: ", "Blokace: ") + r.Issues.Count(i => i.BlocksInstall)
          + " · " + T("попередження: ", "предупреждения: ", "warnings: ", "ostrzeżenia: ", "varování: ")
          + r.Issues.Count(i => i.Severity == CleanReinstallIssueSeverity.Warning)
        : "";

    public string InstallLabel => T("Буде встановлено", "Будет установлено", "Will be installed", "Zostanie zainstalowane", "Bude nainstalováno");
    public string InstallTitle => SelectedInstallChoice?.DisplayName
        ?? T("Немає сумісної Windows", "Нет совместимой Windows", "No compatible Windows", "Brak zgodnego Windows", "Žádný kompatibilní Windows");
    public string InstallDescription => SelectedInstallChoice?.Detail ?? "";
    public string InstallHint => T("Мова й клавіатура: ", "Язык и клавиатура: ", "Language and keyboard: ", "Język i klawiatura: ", "Jazyk a klávesnice: ")
        + Options.Language;
    public string ChangeInstallText => T("Змінити", "Изменить", "Change", "Zmień", "Změnit");
    public string InstallPickerLabel => T("Оберіть Windows", "Выберите Windows", "Choose Windows", "Wybierz Windows", "Vyberte Windows");
    public string InstallPickerDescription => T("Показано лише версії, дозволені з вашої поточної Windows.",
        "Показаны только версии, разрешённые с вашей текущей Windows.",
        "Only the versions allowed from your current Windows are listed.",
        "Widoczne są tylko wersje dozwolone z Twojego obecnego Windows.",
        "Zobrazeny jsou jen verze povolené z vašeho současného Windows.");
    public string ConfirmInstallChoiceText => T("Готово", "Готово", "Done", "Gotowe", "Hotovo");
    public string StartButtonText => T("Почати", "Начать", "Start", "Start", "Začít");

    public string ConfirmationTitle => T("Почати чисту переустановку?", "Начать чистую переустановку?", "Start the clean reinstall?",
        "Rozpocząć czystą reinstalację?", "Zahájit čistou přeinstalaci?");
    /// <summary>
    /// Falls back to "Windows" when nothing is selected.
    /// </summary>
    public string ConfirmationMessage => T("Flow підготує ", "Flow подготовит ", "Flow will prepare ", "Flow przygotuje ", "Flow připraví ")
        + (SelectedInstallChoice?.DisplayName ?? "Windows")
        + T(" у режимі чернетки.", " в режиме черновика.", " as a draft.", " jako wersję roboczą.", " jako koncept.");
    public string ConfirmationWarning => T("Під час переустановки все на диску Windows буде видалено. Збережіть свої файли.",
        "При переустановке всё на диске Windows будет удалено. Сохраните свои файлы.",
        "The reinstall erases everything on the Windows drive. Save your files first.",
        "Reinstalacja usuwa wszystko z dysku Windows. Najpierw zapisz swoje pliki.",
        "Přeinstalace smaže vše na disku Windows. Nejdřív si uložte soubory.");
    public string ConfirmButtonText => T("Підтвердити", "Подтвердить", "Confirm", "Potwierdź", "Potvrdit");
    public string CancelConfirmationText => T("Скасувати", "Отменить", "Cancel", "Anuluj", "Zrušit");
}
