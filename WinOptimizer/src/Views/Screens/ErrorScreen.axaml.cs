/*
 * Avalonia user control whose visual content is built from its paired XAML markup when
 * constructed.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace WinOptimizer.Views.Screens;

public partial class ErrorScreen : UserControl
{
    public ErrorScreen() => InitializeComponent();

    /// <summary>
    /// Must run in the constructor so the markup populates this instance before display.
    /// </summary>
    private void InitializeComponent() => AvaloniaXamlLoader.Load(this);
}
