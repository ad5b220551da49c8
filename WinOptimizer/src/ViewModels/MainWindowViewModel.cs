using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using WinOptimizer.Core.Interfaces;
using WinOptimizer.Core.Models.Reinstall;
using WinOptimizer.Services.Optimization;
using WinOptimizer.Services.Reinstall;

namespace WinOptimizer.ViewModels;

/// <summary>
/// MainWindow.ShowScreen builds a new screen for each value. A value with no case there leaves the
/// window without content.
/// </summary>
public enum AppScreen
{
    Language,
    Activation,
    Analyzing,
    Main,
    LanguagePackDownload,
    InstallPhase1,
    AppInstallation,
    Completed,
    Error
}

/// <summary>
/// DataContext of the window and of every screen; each screen's part lives in its own partial file.
/// </summary>
public partial class MainWindowViewModel : ViewModelBase
{
    // UI language code -> Windows language and keyboard of the reinstall.
    private static readonly (string Code, string Culture)[] Languages =
    [
        ("en", "en-US"),
        ("uk", "uk-UA"),
        ("ru", "ru-RU"),
        ("pl", "pl-PL"),
        ("cs", "cs-CZ")
    ];

    /// <summary>
    /// The app always opens on language selection.
    /// </summary>
    [ObservableProperty] private AppScreen _currentScreen = AppScreen.Language;
    /// <summary>
    /// T falls back to the Ukrainian text for this value and for any code it does not recognise.
    /// </summary>
    [ObservableProperty] private string _language = "uk";
    [ObservableProperty] private bool _isClosing;

    private readonly HttpClient _http;
    private readonly ICleanReinstallPlanner _planner;
    private readonly WindowsImageManifestTrustService _trust;
    private readonly AppInstallerService _appInstaller;
    private readonly DateTime _sessionStartedUtc = DateTime.UtcNow;

    public AppSettings Settings { get; }
    public CleanReinstallOptions Options { get; } = new();
    public MainMenuViewModel MainMenu { get; } = new();

    /// <summary>
    /// The folder the images are downloaded to and checked in.
    /// </summary>
    public string DownloadRoot { get; }

    /// <summary>
    /// When http or trust is null, the view model creates its own. When dataRoot is null, the root
    /// is CommonApplicationData\WinFlow\CleanReinstall, or the temp folder instead of
    /// CommonApplicationData when that path is blank. Images and Draft sit under that root.
    /// </summary>
    public MainWindowViewModel(
        AppSettings settings,
        HttpClient? http = null,
        WindowsImageManifestTrustService? trust = null,
        string? dataRoot = null)
    {
        Settings = settings;
        _http = http ?? new HttpClient();
        _planner = new CleanReinstallPlanner();
        _trust = trust ?? new WindowsImageManifestTrustService();
        _appInstaller = new AppInstallerService();
        var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        var root = dataRoot ?? Path.Combine(string.IsNullOrWhiteSpace(common) ? Path.GetTempPath() : common,
            "WinFlow", "CleanReinstall");
        DownloadRoot = Path.Combine(root, "Images");
        ArtifactsRoot = Path.Combine(root, "Draft");
    }

    /// <summary>
    /// Picks the text of the UI language the way AppItemViewModel picks descriptions.
    /// </summary>
    protected string T(string uk, string ru, string en, string pl, string cs) =>
        (Language ?? "uk").Trim().ToLowerInvariant() switch
        {
            var v when v.StartsWith("ru") => ru,
            var v when v.StartsWith("en") => en,
            var v when v.StartsWith("pl") => pl,
            var v when v.StartsWith("cs") || v.StartsWith("cz") => cs,
            _ => uk
        };

    // Every text is computed from the language and the screen, so one notification for all
    // properties refreshes whatever is bound.
    partial void OnLanguageChanged(string value) => OnPropertyChanged(string.Empty);
    partial void OnCurrentScreenChanged(AppScreen value) => OnPropertyChanged(string.Empty);

    [RelayCommand]
    private void SelectLanguage(string code)
    {
        // An unknown or null code matches no entry, so FirstOrDefault yields a default tuple whose
        // Culture is null, and en-US is used. Language still takes the unknown code, so T then
        // shows the Ukrainian texts.
        var culture = Languages.FirstOrDefault(l => l.Code == code).Culture ?? "en-US";
        Language = code;
        Options.Language = culture;
        // The keyboard layout always follows the chosen language.
        Options.KeyboardLayout = culture;
        CurrentScreen = AppScreen.Activation;
    }

    /// <summary>
    /// Title, Subtitle, StatusText and MascotMessage give an empty string on every screen they do
    /// not list.
    /// </summary>
    public string Title => CurrentScreen switch
    {
        AppScreen.Activation => T("Активуйте Flow", "Активируйте Flow", "Activate Flow", "Aktywuj Flow", "Aktivujte Flow"),
        AppScreen.Analyzing => T("Аналізую ваш ПК", "Анализирую ваш ПК", "Analysing your PC", "Analizuję Twój komputer", "Analyzuji váš počítač"),
        AppScreen.Error => ErrorTitle,
        _ => ""
    };

    public string Subtitle => CurrentScreen switch
    {
        AppScreen.Activation => T("Введіть 12-значний код активації, щоб продовжити.",
            "Введите 12-значный код активации, чтобы продолжить.",
            "Enter your 12-digit activation code to continue.",
            "Wpisz 12-cyfrowy kod aktywacyjny, aby kontynuować.",
            "Zadejte 12místný aktivační kód a pokračujte."),
        AppScreen.Analyzing => T("Перевіряю Windows, диски, прошивку та мережу. Нічого не змінюється.",
            "Проверяю Windows, диски, прошивку и сеть. Ничего не меняется.",
            "Checking Windows, disks, firmware and network. Nothing is changed.",
            "Sprawdzam Windows, dyski, firmware i sieć. Nic nie jest zmieniane.",
            "Kontroluji Windows, disky, firmware a síť. Nic se nemění."),
        _ => ""
    };

    public string StatusText => CurrentScreen switch
    {
        AppScreen.Activation => T("Крок 2", "Шаг 2", "Step 2", "Krok 2", "Krok 2"),
        AppScreen.Analyzing => AnalysisStatus,
        AppScreen.Main => MainStatusText,
        AppScreen.LanguagePackDownload => DownloadStatusText,
        _ => ""
    };

    public string MascotMessage => CurrentScreen switch
    {
        AppScreen.Activation => T("Код є в листі після покупки.", "Код есть в письме после покупки.",
            "Your code is in the email you got after purchase.", "Kod jest w e-mailu po zakupie.",
            "Kód najdete v e-mailu po nákupu."),
        AppScreen.Main => MainMascotMessage,
        AppScreen.InstallPhase1 => T("Готую все наперед. Цей ПК не змінюється.", "Готовлю всё заранее. Этот ПК не меняется.",
            "Preparing everything ahead. This PC is not changed.", "Przygotowuję wszystko z wyprzedzeniem. Ten komputer nie jest zmieniany.",
            "Připravuji vše předem. Tento počítač se nemění."),
        _ => ""
    };
}
