using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace WinOptimizer.ViewModels;

public class LogEntry : ObservableObject
{
    public string Icon { get; set; } = "";
    public string Text { get; set; } = "";
    public IBrush IconBrush { get; set; } = new SolidColorBrush(Color.Parse("#888888"));

    private double _opacity;
    /// <summary>
    /// Raises change notification, unlike the other properties, so the view can fade the line by
    /// changing Opacity alone. It starts at 0, fully transparent.
    /// </summary>
    public double Opacity
    {
        get => _opacity;
        set => SetProperty(ref _opacity, value);
    }
}
