using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace WinOptimizer.ViewModels;

/// <summary>
/// The figures and texts of the Completed screen, computed from this session.
/// </summary>
public sealed record CompletedActionsSummary(
    string PillPrimaryText, string ScreenTitleText, string ScreenSubtitleText,
    string StatAppliedLabel, string StatAppliedValue, string StatAppliedSubtitle,
    string StatRemovedLabel, string StatRemovedValue, string StatRemovedSubtitle,
    string StatModulesLabel, string StatModulesValue, string StatModulesSubtitle,
    string StatSessionLabel, string StatSessionValue, string StatSessionSubtitle,
    string LogEntryMessage, string LogEntrySubtext, string CloseButtonText);

public sealed record SessionModules(CompletedActionsSummary CompletedActions);

public partial class MainWindowViewModel
{
    [ObservableProperty] private bool _isInstallingApps;
    [ObservableProperty] private double _appInstallProgress;
    [ObservableProperty] private string _appInstallCurrentText = "";
    [ObservableProperty] private string _appInstallDetailText = "";
    [ObservableProperty] private string _appInstallNoticeText = "";

    /// <summary>
    /// Stages are shown against this total, e.g. "5/6".
    /// </summary>
    private const int SessionStages = 6;
    private int _stagesCompleted;
    private int _appsInstalled;

    public ObservableCollection<AppItemViewModel> AvailableApps { get; } = [];

    private void ShowAppInstallation()
    {
        // Reaching here means 5 stages are done when files were downloaded, 4 when none were;
        // installing adds one, skipping does not.
        _stagesCompleted = DownloadedFileCount > 0 ? 5 : 4;
        AvailableApps.Clear();
        // Rebuilt each time, so earlier selections and statuses are dropped.
        foreach (var app in _appInstaller.GetAvailableApps())
            AvailableApps.Add(new AppItemViewModel(app, Language));
        AppInstallNoticeText = T("Програми встановлюються на цей ПК через winget.", "Программы устанавливаются на этот ПК через winget.",
            "The apps are installed on this PC through winget.", "Aplikacje są instalowane na tym komputerze przez winget.",
            "Aplikace se instalují na tento počítač přes winget.");
        CurrentScreen = AppScreen.AppInstallation;
    }

    /// <summary>
    /// The count text reads every item's IsSelected, so it must be refreshed from outside when a
    /// selection changes.
    /// </summary>
    public void RefreshAppSelectionText()
    {
        OnPropertyChanged(nameof(AppSelectionCountText));
        OnPropertyChanged(nameof(AppSelectionText));
    }

    [RelayCommand]
    private async Task InstallSelectedAppsAsync()
    {
        var selected = AvailableApps.Where(a => a.IsSelected).ToList();
        // With nothing selected the user gets a notice and stays on this screen.
        if (selected.Count == 0)
        {
            AppInstallNoticeText = T("Оберіть хоча б одну програму.", "Выберите хотя бы одну программу.", "Select at least one app.",
                "Wybierz co najmniej jedną aplikację.", "Vyberte alespoň jednu aplikaci.");
            return;
        }
        IsInstallingApps = true;
        AppInstallProgress = 0;
        // Apps install one after another; a failure marks that app and the loop moves on.
        for (var i = 0; i < selected.Count; i++)
        {
            var app = selected[i];
            AppInstallCurrentText = app.Name;
            AppInstallDetailText = $"{i + 1}/{selected.Count}";
            app.Status = T("Встановлюю…", "Устанавливаю…", "Installing…", "Instaluję…", "Instaluji…");
            var (success, message) = await _appInstaller.InstallAsync(app.Data);
            if (success)
                _appsInstalled++;
            app.Status = success
                ? "✓ " + T("Встановлено", "Установлено", "Installed", "Zainstalowano", "Nainstalováno")
                : "✗ " + T("Помилка", "Ошибка", "Failed", "Błąd", "Chyba");
            // The failure message stays until the next app's counter replaces it.
            if (!success)
                AppInstallDetailText = app.Name + ": " + message;
            // Progress counts apps, not bytes: with 4 selected, each finished app adds 25.
            AppInstallProgress = (i + 1) * 100.0 / selected.Count;
            // AppInstallProgressText is derived, so its change is raised by hand.
            OnPropertyChanged(nameof(AppInstallProgressText));
        }
        IsInstallingApps = false;
        _stagesCompleted++;
        CurrentScreen = AppScreen.Completed;
    }

    [RelayCommand]
    private void AppInstallSecondary()
    {
        // Skip is ignored while an install runs, and it does not count a stage.
        if (!IsInstallingApps)
            CurrentScreen = AppScreen.Completed;
    }

    public string AppSelectionCountText => $"{AvailableApps.Count(a => a.IsSelected)}/{AvailableApps.Count}";
    public string AppSelectionText => T("обрано програм", "выбрано программ", "apps selected", "wybrane aplikacje", "vybrané aplikace");
    public string AppInstallTitle => T("Встановіть потрібні програми", "Установите нужные программы", "Install your apps",
        "Zainstaluj potrzebne aplikacje", "Nainstalujte potřebné aplikace");
    public string AppInstallSubtitle => T("Оберіть програми — Flow встановить їх по черзі.", "Выберите программы — Flow установит их по очереди.",
        "Pick the apps and Flow installs them one by one.", "Wybierz aplikacje, a Flow zainstaluje je po kolei.", "Vyberte aplikace a Flow je nainstaluje jednu po druhé.");
    public string AppInstallStatusLabel => T("Крок 4", "Шаг 4", "Step 4", "Krok 4", "Krok 4");
    /// <summary>
    /// Truncated, so 66.67 shows as 66%.
    /// </summary>
    public string AppInstallProgressText => $"{(int)AppInstallProgress}%";
    public string AppInstallProgressLabel => T("Встановлення", "Установка", "Installing", "Instalacja", "Instalace");
    public string AppInstallPrimaryText => T("Встановити", "Установить", "Install", "Zainstaluj", "Nainstalovat");
    public string AppInstallSecondaryText => T("Пропустити", "Пропустить", "Skip", "Pomiń", "Přeskočit");

    // ── Completed ──

    public bool CanGoNext => !IsInstallingApps;
    public bool ShowLogEntry => InstallLog.Count > 0;

    /// <summary>
    /// Rebuilt on every read so the session time is current; minutes are the total, so 75 min 5 s
    /// reads 75:05.
    /// </summary>
    public SessionModules Modules => new(BuildCompletedActions(DateTime.UtcNow - _sessionStartedUtc));

    // The session time is read once, so its minutes and seconds come from the same moment.
    private CompletedActionsSummary BuildCompletedActions(TimeSpan session) => new(
        PillPrimaryText: T("Готово", "Готово", "Done", "Gotowe", "Hotovo"),
        ScreenTitleText: T("Усе готово", "Всё готово", "All done", "Wszystko gotowe", "Vše hotovo"),
        ScreenSubtitleText: T("Ось що Flow зробив за цю сесію.", "Вот что Flow сделал за эту сессию.", "Here is what Flow did this session.",
            "Oto co Flow zrobił w tej sesji.", "Toto Flow udělal v této relaci."),
        StatAppliedLabel: T("Програми", "Программы", "Apps", "Aplikacje", "Aplikace"),
        StatAppliedValue: _appsInstalled.ToString(),
        StatAppliedSubtitle: T("встановлено", "установлено", "installed", "zainstalowano", "nainstalováno"),
        StatRemovedLabel: T("Антивіруси", "Антивирусы", "Antivirus", "Antywirusy", "Antiviry"),
        StatRemovedValue: Antiviruses.Count(a => a.IsRemoved).ToString(),
        StatRemovedSubtitle: T("видалено", "удалено", "removed", "usunięto", "odebráno"),
        StatModulesLabel: T("Етапи", "Этапы", "Stages", "Etapy", "Fáze"),
        StatModulesValue: $"{_stagesCompleted}/{SessionStages}",
        StatModulesSubtitle: T("завершено", "завершено", "completed", "ukończono", "dokončeno"),
        StatSessionLabel: T("Сесія", "Сессия", "Session", "Sesja", "Relace"),
        StatSessionValue: $"{(int)session.TotalMinutes:00}:{session.Seconds:00}",
        StatSessionSubtitle: T("хв:с", "мин:с", "min:sec", "min:s", "min:s"),
        LogEntryMessage: InstallLog.LastOrDefault()?.Text ?? "",
        LogEntrySubtext: T("Останній крок підготовки", "Последний шаг подготовки", "Last preparation step", "Ostatni krok przygotowania", "Poslední krok přípravy"),
        CloseButtonText: T("Закрити", "Закрыть", "Close", "Zamknij", "Zavřít"));

    /// <summary>
    /// Artifacts stays null until the draft files are written, which reads as 0 files.
    /// </summary>
    public string SummaryActionsText => T("Підготовлено файлів: ", "Подготовлено файлов: ", "Files prepared: ", "Przygotowane pliki: ", "Připravené soubory: ")
        + (Artifacts?.Files.Count ?? 0) + " · " + T("програм: ", "программ: ", "apps: ", "aplikacje: ", "aplikace: ") + _appsInstalled;

    /// <summary>
    /// Only raises IsClosing; closing the window is left to whatever observes it.
    /// </summary>
    [RelayCommand]
    private void CloseApp() => IsClosing = true;
}
