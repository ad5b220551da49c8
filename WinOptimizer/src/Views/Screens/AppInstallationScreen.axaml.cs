/*
 * Animates the installation screen and toggles app selection on tile presses. A 24 ms timer runs
 * only while the control is attached to the visual tree. Each tick derives a mascot bob and two
 * opacity pulses from the time since attach.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using System;
using WinOptimizer.ViewModels;

namespace WinOptimizer.Views.Screens;

public partial class AppInstallationScreen : UserControl
{
    private DispatcherTimer? _animTimer;
    private DateTime _startTime = DateTime.UtcNow;

    public AppInstallationScreen()
    {
        InitializeComponent();
        AttachedToVisualTree += (_, _) => Start();
        DetachedFromVisualTree += (_, _) => Stop();
    }

    private void Start()
    {
        // Resetting here restarts every animation phase at zero on each attach.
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

    private void OnAppTilePressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not Border border)
        {
            return;
        }

        if (border.Tag is not AppItemViewModel item)
        {
            return;
        }

        // While apps are installing, the press leaves the selection unchanged and the event
        // unhandled.
        if (DataContext is MainWindowViewModel main && main.IsInstallingApps)
        {
            return;
        }

        item.IsSelected = !item.IsSelected;
        if (DataContext is MainWindowViewModel vm)
        {
            vm.RefreshAppSelectionText();
        }
        e.Handled = true;
    }

    private void OnAnimTick(object? sender, EventArgs e)
    {
        var seconds = (DateTime.UtcNow - _startTime).TotalSeconds;

        if (MascotImage.RenderTransform is TranslateTransform tf)
        {
            // Bobs the mascot ±4 px at 0.30 Hz, one cycle about every 3.3 s.
            tf.Y = Math.Sin(seconds * 2 * Math.PI * 0.30) * 4;
        }

        // Sine plus one spans 0 to 2, so the opacity stays between 0.58 and 0.74.
        AmbientWash.Opacity = 0.58 + (Math.Sin(seconds * 2 * Math.PI * 0.08) + 1) * 0.08;
        // Same scheme at 0.70 Hz, so the opacity ranges from 0.72 to 1.0.
        OnlineDot.Opacity = 0.72 + (Math.Sin(seconds * 2 * Math.PI * 0.70) + 1) * 0.14;
    }
}
