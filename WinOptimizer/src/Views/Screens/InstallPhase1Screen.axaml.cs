using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using Avalonia.Threading;
using WinOptimizer.ViewModels;

namespace WinOptimizer.Views.Screens;

public partial class InstallPhase1Screen : UserControl
{
    private DispatcherTimer? _animTimer;
    private DateTime _startTime = DateTime.UtcNow;
    private MainWindowViewModel? _vm;

    public InstallPhase1Screen()
    {
        InitializeComponent();
        // Start and Stop follow attachment, so the timer only runs while the screen is in the
        // visual tree. Every reattach also resets the elapsed clock to zero.
        AttachedToVisualTree  += (_, _) => Start();
        DetachedFromVisualTree += (_, _) => Stop();
        DataContextChanged    += OnDataContextChanged;
    }

    /// <summary>Called when the DataContext is assigned or replaced.</summary>
    private void OnDataContextChanged(object? sender, EventArgs e)
    {
        // Unsubscribe from the old ViewModel
        if (_vm is not null)
            _vm.PropertyChanged -= OnVmPropertyChanged;

        _vm = DataContext as MainWindowViewModel;

        // Subscribe to the new ViewModel and update immediately
        if (_vm is not null)
        {
            _vm.PropertyChanged += OnVmPropertyChanged;
            // The gauge is drawn from the new view model right away, without waiting for its next
            // progress change.
            UpdateProgress();
        }
    }

    /// <summary>
    /// Reacts to ViewModel property changes.
    /// Posts onto the UI thread.
    /// </summary>
    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only ProgressPercent redraws the gauge. The bound texts refresh through XAML bindings
        // instead.
        if (e.PropertyName is nameof(MainWindowViewModel.ProgressPercent))
            Dispatcher.UIThread.Post(UpdateProgress);
    }

    private void Start()
    {
        _startTime = DateTime.UtcNow;
        // A 24 ms interval gives about 42 ticks per second.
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

    // ── Progress ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Updates the percent readout and the circular arc from actual install progress.
    /// </summary>
    private void UpdateProgress()
    {
        if (_vm is null) return;

        var percent = Math.Clamp(_vm.ProgressPercent, 0.0, 100.0);

        PercentText.Text     = ((int)percent).ToString();
        ProgressArc.Data     = BuildArcGeometry(percent);

        // Move the leading-edge dot to the arc tip
        var angleRad = ((percent * 3.6) - 90.0) * Math.PI / 180.0;
        var tipX = 78 + 64 * Math.Cos(angleRad);
        var tipY = 78 + 64 * Math.Sin(angleRad);
        Canvas.SetLeft(ArcTipDot, tipX - ArcTipDot.Width  / 2.0);
        Canvas.SetTop (ArcTipDot, tipY - ArcTipDot.Height / 2.0);
        // The dot stays hidden up to 0.5%, where the arc is still empty or only a speck.
        ArcTipDot.Opacity = percent > 0.5 ? 1.0 : 0.0;
    }

    // ── Animation tick (24 ms, ~42 fps) ───────────────────────────────────────

    private void OnAnimTick(object? sender, EventArgs e)
    {
        var t = (DateTime.UtcNow - _startTime).TotalSeconds;

        // Mascot float: ±4 px sine wave, ~0.3 Hz
        if (MascotImage.RenderTransform is TranslateTransform mt)
            mt.Y = Math.Sin(t * 2 * Math.PI * 0.30) * 4.0;

        // Ambient wash: soft breathing pulse
        AmbientWash.Opacity = 0.58 + (Math.Sin(t * 2 * Math.PI * 0.08) + 1) * 0.08;

        // Live dot: gentle pulse
        OnlineDot.Opacity = 0.72 + (Math.Sin(t * 2 * Math.PI * 0.7) + 1) * 0.14;

        // Loading bouncing dots — smooth sine hump, at rest for half of each period
        BounceDot(Dot1, t, 0.0);
        BounceDot(Dot2, t, 0.18);
        BounceDot(Dot3, t, 0.36);

        // Timer
        var elapsed = (int)t;
        ElapsedText.Text = $"{elapsed / 60:00}:{elapsed % 60:00}";
        // Below 0% the ETA text keeps its last value.
        var percent = _vm?.ProgressPercent ?? 0.0;
        if (percent > 0 && percent < 100)
        {
            // Linear projection from the average rate so far. At 30 s elapsed and 20%, 30 / 20 *
            // 80 gives 120 s left. The percent > 0 guard above keeps this from dividing by zero.
            var estimated = t / percent * (100.0 - percent);
            EtaText.Text = _vm?.FormatEtaText(estimated) ?? "~...";
        }
        else if (percent >= 100)
        {
            EtaText.Text = _vm?.FormatEtaText(0) ?? "0 sec";
        }
    }

    // ── Arc geometry ──────────────────────────────────────────────────────────

    /// <summary>
    /// Builds a clockwise arc path from 12 o'clock proportional to <paramref name="percent"/>.
    /// Center (78, 78), radius 64 — matches the ring placed in XAML.
    /// Values above 99.9 are capped at 99.9 so the arc doesn't collapse to a full circle
    /// (ArcTo with start == end is undefined / invisible).
    /// </summary>
    private static Geometry BuildArcGeometry(double percent)
    {
        if (percent <= 0.0)
            return new StreamGeometry();

        // At 99.9% the end point sits just short of the start, so ArcTo still has two distinct
        // points.
        if (percent > 99.9) percent = 99.9;

        var sweepDeg  = percent * 360.0 / 100.0;
        // These values must stay in step with the EllipseGeometry ring in XAML and with the
        // tip-dot math in UpdateProgress.
        const double cx = 78, cy = 78, r = 64;

        var startAngle = (-90.0) * Math.PI / 180.0;
        var startX     = cx + r * Math.Cos(startAngle);
        var startY     = cy + r * Math.Sin(startAngle);

        var endAngle = (sweepDeg - 90.0) * Math.PI / 180.0;
        var endX     = cx + r * Math.Cos(endAngle);
        var endY     = cy + r * Math.Sin(endAngle);

        // ArcTo needs this flag to pick the longer of the two possible arcs once the sweep passes
        // half a turn.
        var largeArc = sweepDeg > 180;

        var geo = new StreamGeometry();
        using (var ctx = geo.Open())
        {
            ctx.BeginFigure(new Point(startX, startY), false);
            ctx.ArcTo(
                new Point(endX, endY),
                new Size(r, r),
                0,
                largeArc,
                SweepDirection.Clockwise);
            ctx.EndFigure(false);
        }

        return geo;
    }

    private static void BounceDot(Ellipse dot, double t, double phase)
    {
        var periodSec = 1.10;
        // Phase is in seconds, so Dot2 and Dot3 run 0.18 s and 0.36 s ahead of Dot1 in a 1.10 s
        // period.
        var angle     = (t + phase) * 2 * Math.PI / periodSec % (2 * Math.PI);
        // Clamping the negative half of the sine to zero holds each dot still for half of every
        // period.
        var hump      = Math.Max(0.0, Math.Sin(angle));
        if (dot.RenderTransform is TranslateTransform tt)
            tt.Y = -hump * 4.0;
        dot.Opacity = 0.45 + hump * 0.55;
    }
}
