/*
 * Runs a download-progress screen: while attached to the visual tree, a 24 ms dispatcher timer
 * animates the mascot, backdrop, status dot and three bouncing dots, and estimates time remaining
 * from elapsed seconds and the view model's ProgressPercent. Percent text and bar width also
 * refresh on each ProgressPercent change, posted to the UI thread. Attaching restarts the clock
 * and detaching stops the timer.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Threading;
using WinOptimizer.ViewModels;

namespace WinOptimizer.Views.Screens;

public partial class LanguagePackDownloadScreen : UserControl
{
    private DispatcherTimer? _animTimer;
    private DateTime _startTime = DateTime.UtcNow;
    private MainWindowViewModel? _vm;

    public LanguagePackDownloadScreen()
    {
        InitializeComponent();

        AttachedToVisualTree += (_, _) => Start();
        DetachedFromVisualTree += (_, _) => Stop();
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // Unsubscribe from the previous view model so it stops driving this control.
        if (_vm != null)
            _vm.PropertyChanged -= OnVmPropertyChanged;

        _vm = DataContext as MainWindowViewModel;
        if (_vm != null)
        {
            _vm.PropertyChanged += OnVmPropertyChanged;
            UpdateProgress();
        }
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainWindowViewModel.ProgressPercent))
            Dispatcher.UIThread.Post(UpdateProgress);
    }

    private void Start()
    {
        _startTime = DateTime.UtcNow;
        _animTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(24) };
        _animTimer.Tick += OnAnimTick;
        _animTimer.Start();
        UpdateProgress();
    }

    private void Stop()
    {
        _animTimer?.Stop();
        _animTimer = null;
    }

    private void UpdateProgress()
    {
        if (_vm == null) return;
        double pct = Math.Clamp(_vm.ProgressPercent, 0, 100);
        PercentText.Text = ((int)pct).ToString();

        // The fill width is derived from the parent track's laid-out width and skipped while that
        // is still zero; a 300 px track at 40% gives 120 px.
        if (ProgressFill.Parent is Border track && track.Bounds.Width > 0)
        {
            ProgressFill.Width = track.Bounds.Width * (pct / 100.0);
        }
    }

    private void OnAnimTick(object? sender, EventArgs e)
    {
        double t = (DateTime.UtcNow - _startTime).TotalSeconds;

        if (MascotImage.RenderTransform is TranslateTransform mascotTransform)
            mascotTransform.Y = Math.Sin(t * 2 * Math.PI * 0.28) * 4;

        // Sine shifted to 0..2 keeps the backdrop between 0.56 and 0.74 opacity, and the status
        // dot below between 0.7 and 1.0.
        AmbientWash.Opacity = 0.56 + (Math.Sin(t * 2 * Math.PI * 0.07) + 1) * 0.09;
        OnlineDot.Opacity = 0.7 + (Math.Sin(t * 2 * Math.PI * 0.75) + 1) * 0.15;

        BounceDot(Dot1, t, 0);
        BounceDot(Dot2, t, 0.18);
        BounceDot(Dot3, t, 0.36);

        double progress = _vm?.ProgressPercent ?? 0;
        int elapsed = Math.Max(1, (int)t);
        if (progress > 0 && progress < 100)
        {
            // Linear extrapolation: 20 s elapsed at 25% gives 20 / 25 * 75 = 60 s left; the
            // progress > 0 check prevents dividing by zero.
            double eta = elapsed / progress * (100.0 - progress);
            EtaText.Text = _vm?.FormatEtaText(eta) ?? "~...";
        }
        else if (progress >= 100)
        {
            EtaText.Text = _vm?.FormatEtaText(0) ?? "0 sec";
        }

        // Refreshing every tick makes the bar follow later changes in the track's width.
        UpdateProgress();
    }

    private static void BounceDot(Ellipse dot, double t, double phase)
    {
        // Each bounce lasts 1.1 s, and each dot runs 0.18 s ahead of the previous one.
        var raw = ((t + phase) * 2 * Math.PI / 1.1) % (Math.PI * 2);
        // Clamping the negative half of the sine leaves each dot resting for half its cycle, and
        // lift 0..1 maps to a 0..4 px rise and 0.45..1 opacity.
        var lift = Math.Max(0, Math.Sin(raw));
        if (dot.RenderTransform is TranslateTransform transform)
            transform.Y = -lift * 4.0;
        dot.Opacity = 0.45 + lift * 0.55;
    }
}
