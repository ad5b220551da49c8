/*
 * Turns an app name into either a bundled PNG icon or a coloured letter tile. Resolve and
 * ResolveGlyph each scan an ordered keyword table with case-insensitive substring matching and
 * take the first hit, so table order decides which entry wins. Resolve loads the icon through
 * Load, which stores each key's outcome in a shared dictionary so later lookups reuse it.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace WinOptimizer.Views.Screens;

/// <summary>Resolves an install target to a bundled app-brand icon bitmap.</summary>
internal static class AppIcons
{
    /// <summary>
    /// Keyed by asset key, not app name. A null value records a load that failed, so that asset is
    /// not retried.
    /// </summary>
    private static readonly Dictionary<string, Bitmap?> _cache = new();

    // Keyword (matched case-insensitively against the target Name) -> bundled asset key.
    private static readonly (string Keyword, string Key)[] Map =
    {
        ("Visual C++", "visualcpp"),
        ("7-Zip",      "sevenzip"),
        ("7Zip",       "sevenzip"),
        ("WinRAR",     "winrar"),
        ("Chrome",     "chrome"),
        ("Firefox",    "firefox"),
        ("VLC",        "vlc"),
        ("Telegram",   "telegram"),
        ("WhatsApp",   "whatsapp"),
        ("Notepad",    "notepadpp"),
        ("Everything", "everything"),
        ("AIDA64",     "aida64"),
        ("Lightshot",  "lightshot"),
        ("TeamViewer", "teamviewer"),
        ("qBittorrent","qbittorrent"),
        ("AnyDesk",    "anydesk"),
    };

    /// <summary>Returns the matching bundled icon, or <c>null</c> to fall back to a letter tile.</summary>
    public static Bitmap? Resolve(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        // The first keyword contained in the name wins, so "Notepad++ 8.6" matches "Notepad" and
        // yields the notepadpp asset. Both 7-Zip spellings point at the same key.
        foreach (var (keyword, key) in Map)
        {
            if (name.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                return Load(key);
        }
        return null;
    }

    // Per-app colour tiles: keyword -> glyph, background, foreground.
    private static readonly (string Keyword, string Glyph, string Bg, string Fg)[] Glyphs =
    {
        ("Visual C++", "VC", "#EEF2FF", "#3538CD"),
        ("7-Zip",      "7Z", "#FEF3C7", "#92400E"),
        ("7Zip",       "7Z", "#FEF3C7", "#92400E"),
        ("WinRAR",     "WR", "#FEE2E2", "#991B1B"),
        ("Notepad",    "N+", "#ECFDF3", "#067647"),
        ("AnyDesk",    "AD", "#FEE2E2", "#B42318"),
        ("Chrome",     "CH", "#EEF4FF", "#3538CD"),
        ("Firefox",    "FF", "#FFF7ED", "#C2410C"),
        ("VLC",        "VL", "#FFF7ED", "#C2410C"),
        ("Telegram",   "TG", "#E0F2FE", "#0369A1"),
        ("WhatsApp",   "WA", "#ECFDF3", "#067647"),
        ("Everything", "EV", "#FEF3C7", "#B45309"),
        ("AIDA64",     "A64", "#FEE2E2", "#B42318"),
        ("Lightshot",  "LS", "#FFF7ED", "#C2410C"),
        ("TeamViewer", "TV", "#DBEAFE", "#1D4ED8"),
        ("qBittorrent","QB", "#DBEAFE", "#1D4ED8"),
    };

    /// <summary>Colour tile (glyph / bg / fg) for an app target, else an initial tile.</summary>
    public static (string Glyph, string Bg, string Fg) ResolveGlyph(string name)
    {
        if (!string.IsNullOrWhiteSpace(name))
        {
            foreach (var (keyword, glyph, bg, fg) in Glyphs)
                if (name.Contains(keyword, StringComparison.OrdinalIgnoreCase))
                    return (glyph, bg, fg);
        }
        // With no keyword hit, the tile uses the first character of the trimmed name in upper
        // case, so " zoom " gives "Z". A blank name gives "?". Both use the default colours.
        return ((string.IsNullOrWhiteSpace(name) ? "?" : name.Trim()[..1].ToUpperInvariant()), "#EEF4FF", "#3538CD");
    }

    private static Bitmap? Load(string key)
    {
        // A hit returns the stored value even when it is null, which skips another open attempt.
        if (_cache.TryGetValue(key, out var cached)) return cached;
        try
        {
            // The key must match a PNG file name under Assets/Apps.
            using var stream = AssetLoader.Open(new Uri($"avares://WinFlow/Assets/Apps/{key}.png"));
            var bmp = new Bitmap(stream);
            _cache[key] = bmp;
            return bmp;
        }
        catch
        {
            // Any exception is cached as null, so the caller falls back to a letter tile.
            _cache[key] = null;
            return null;
        }
    }
}
