/*
 * Turns a product display name into a bundled PNG by matching it case-insensitively against known
 * brand substrings. Each image is loaded once from the app's assets and cached by key, and a
 * failed load is cached as null so it is not retried.
 */
using System;
using System.Collections.Generic;
using Avalonia.Media.Imaging;
using Avalonia.Platform;

namespace WinOptimizer.Views.Screens;

/// <summary>
/// Brand icons for antivirus products and cleaning tools, resolved by display name. Returns null
/// when the brand is not mapped, and the caller then falls back to the generic icon.
/// </summary>
internal static class BrandIcons
{
    /// <summary>
    /// The first entry whose text appears anywhere in the name wins, so order matters. Several
    /// spellings share one key and so reuse one cached image. For example, "Trend Micro Maximum
    /// Security" resolves to trendmicro.
    /// </summary>
    private static readonly (string Match, string Key)[] Map =
    [
        ("McAfee", "mcafee"),
        ("Norton", "norton"),
        ("Bitdefender", "bitdefender"),
        ("Kaspersky", "kaspersky"),
        ("Avast", "avast"),
        ("AVG", "avg"),
        ("ESET", "eset"),
        ("Trend Micro", "trendmicro"),
        ("TrendMicro", "trendmicro"),
        ("Webroot", "webroot"),
        ("Sophos", "sophos"),
        ("F-Secure", "fsecure"),
        ("FSecure", "fsecure"),
        ("Panda", "panda"),
        ("Comodo", "comodo"),
        ("Malwarebytes", "malwarebytes"),
        ("Windows Defender", "defender"),
        ("Microsoft Defender", "defender"),
    ];

    /// <summary>
    /// Keyed by asset key, not display name; a null value marks a load that failed.
    /// </summary>
    private static readonly Dictionary<string, Bitmap?> _cache = new();

    public static Bitmap? Resolve(string displayName)
    {
        foreach (var (match, key) in Map)
            if (displayName.Contains(match, StringComparison.OrdinalIgnoreCase))
                return Load(key);
        return null;
    }

    private static Bitmap? Load(string key)
    {
        // Returns cached nulls too, skipping the asset lookup.
        if (_cache.TryGetValue(key, out var cached)) return cached;
        try
        {
            using var stream = AssetLoader.Open(new Uri($"avares://WinFlow/Assets/Brands/{key}.png"));
            var bmp = new Bitmap(stream);
            _cache[key] = bmp;
            return bmp;
        }
        catch
        {
            // Any exception from opening or decoding the asset lands here.
            _cache[key] = null;
            return null;
        }
    }
}
