using CommunityToolkit.Mvvm.ComponentModel;
using WinOptimizer.Services.Optimization;

namespace WinOptimizer.ViewModels;

public partial class AppItemViewModel : ObservableObject
{
    [ObservableProperty] private bool _isSelected;

    public AppInstallerService.AppInfo Data { get; }
    public string Name => Data.Name;
    public string Description { get; }

    [ObservableProperty] private string _status = "";

    /// <summary>
    /// IsSelected is copied once from data.Selected, so later toggles are not written back to Data.
    /// </summary>
    public AppItemViewModel(AppInstallerService.AppInfo data, string lang)
    {
        Data = data;
        Description = LocalizeDescription(data.Id, data.Description, lang);
        IsSelected = data.Selected;
    }

    /// <summary>
    /// Ids are matched case-insensitively; unknown ids keep the service's own description.
    /// </summary>
    private static string LocalizeDescription(string id, string fallback, string lang)
    {
        // Checks are prefix matches in order, so "en-US" picks English and "cs" or "cz" picks
        // Czech. Any other code, including empty, falls back to Ukrainian.
        string Pick(string language, string uk, string ru, string en, string pl, string cs) =>
            language switch
            {
                var v when v.StartsWith("ru") => ru,
                var v when v.StartsWith("en") => en,
                var v when v.StartsWith("pl") => pl,
                var v when v.StartsWith("cs") || v.StartsWith("cz") => cs,
                _ => uk
            };

        // A null lang is treated as "uk", and the code is trimmed and lowercased before matching.
        var normalized = (lang ?? "uk").Trim().ToLowerInvariant();
        return id.ToLowerInvariant() switch
        {
            "chrome" or "firefox" => Pick(normalized, "Браузер", "Браузер", "Browser", "Przeglądarka", "Prohlížeč"),
            "telegram" or "whatsapp" => Pick(normalized, "Месенджер", "Мессенджер", "Messenger", "Komunikator", "Messenger"),
            "winrar" or "7zip" => Pick(normalized, "Архіватор", "Архиватор", "Archiver", "Archiwizator", "Archivátor"),
            "vlc" => Pick(normalized, "Медіаплеєр", "Медиаплеер", "Media player", "Odtwarzacz multimedialny", "Přehrávač médií"),
            "aida64" => Pick(normalized, "Діагностика ПК", "Диагностика ПК", "PC diagnostics", "Diagnostyka PC", "Diagnostika PC"),
            "notepadpp" => Pick(normalized, "Текстовий редактор", "Текстовый редактор", "Text editor", "Edytor tekstu", "Textový editor"),
            "everything" => Pick(normalized, "Швидкий пошук файлів", "Быстрый поиск файлов", "Fast file search", "Szybkie wyszukiwanie plików", "Rychlé hledání souborů"),
            "lightshot" => Pick(normalized, "Скріншоти", "Скриншоты", "Screenshots", "Zrzuty ekranu", "Snímky obrazovky"),
            "anydesk" or "teamviewer" => Pick(normalized, "Віддалений доступ", "Удалённый доступ", "Remote access", "Zdalny dostęp", "Vzdálený přístup"),
            "qbittorrent" => Pick(normalized, "Торрент-клієнт", "Торрент-клиент", "Torrent client", "Klient torrent", "Torrent klient"),
            "vcredist" => Pick(normalized, "Системні бібліотеки", "Системные библиотеки", "System libraries", "Biblioteki systemowe", "Systémové knihovny"),
            _ => fallback
        };
    }
}
