/*
 * Animates a mascot image, an ambient wash and an online dot with sine waves while the control is
 * shown: attaching starts a 24 ms timer, detaching stops it, and each tick derives its values from
 * elapsed time.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace WinOptimizer.Views.Screens;

public partial class MainScreen : UserControl
{
    private DispatcherTimer? _animTimer;
    private DateTime _startTime = DateTime.UtcNow;

    public MainScreen()
    {
        InitializeComponent();

        AttachedToVisualTree += (_, _) => Start();
        DetachedFromVisualTree += (_, _) => Stop();
    }

    private void Start()
    {
        // Resetting the start time makes every wave restart at phase zero on each attach.
        _startTime = DateTime.UtcNow;
        _animTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(24) };
        _animTimer.Tick += OnAnimTick;
        _animTimer.Start();
    }

    private void Stop()
    {
        _animTimer?.Stop();
        _animTimer = null;
    }

    private void OnAnimTick(object? sender, EventArgs e)
    {
        // Values are computed from t alone, so a late tick causes no drift: the mascot's offset
        // spans -4 to 4, the wash opacity 0.58 to 0.74 and the dot opacity 0.72 to 1.0.
        double t = (DateTime.UtcNow - _startTime).TotalSeconds;
        // Gentle mascot float (~0.3Hz)
        if (MascotImage.RenderTransform is TranslateTransform tt)
            tt.Y = Math.Sin(t * Math.PI * 2 * 0.3) * 4.0;

        // Subtle ambient wash breath (~0.08Hz)
        AmbientWash.Opacity = 0.58 + ((Math.Sin(t * Math.PI * 2 * 0.08) + 1) * 0.08);

        // Faster online dot pulse (~0.7Hz)
        OnlineDot.Opacity = 0.72 + ((Math.Sin(t * Math.PI * 2 * 0.7) + 1) * 0.14);
    }
}
