using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;
using WinOptimizer.Views.Screens;

namespace WinOptimizer.Views.Converters;

/// <summary>
/// Turns an app's name into its tile: the bundled icon when there is one, else a coloured glyph.
/// </summary>
public abstract class AppNameConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Convert(value as string ?? "", parameter as string);

    protected abstract object? Convert(string name, string? parameter);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

public sealed class AppGlyphConverter : AppNameConverter
{
    protected override object? Convert(string name, string? parameter) => AppIcons.ResolveGlyph(name).Glyph;
}

public sealed class AppGlyphBackgroundConverter : AppNameConverter
{
    protected override object? Convert(string name, string? parameter) => Brush.Parse(AppIcons.ResolveGlyph(name).Bg);
}

public sealed class AppGlyphForegroundConverter : AppNameConverter
{
    protected override object? Convert(string name, string? parameter) => Brush.Parse(AppIcons.ResolveGlyph(name).Fg);
}

public sealed class AppIconConverter : AppNameConverter
{
    protected override object? Convert(string name, string? parameter) => AppIcons.Resolve(name);
}

/// <summary>
/// True when a bundled icon exists; ConverterParameter "invert" gives the glyph tile's visibility.
/// </summary>
public sealed class HasAppIconConverter : AppNameConverter
{
    protected override object? Convert(string name, string? parameter) =>
        (AppIcons.Resolve(name) is not null) != (parameter == "invert");
}
