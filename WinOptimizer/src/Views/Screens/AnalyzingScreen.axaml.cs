/*
 * Animates the analyzing screen only while it is in the visual tree: attaching starts a 33 ms
 * dispatcher timer, detaching stops it, and each tick sets the spinner angle, mascot offset and
 * dot opacities from the seconds since the last attach.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace WinOptimizer.Views.Screens;

public partial class AnalyzingScreen : UserControl
{
    private DateTime _startTime = DateTime.UtcNow;
    private DispatcherTimer? _timer;

    public AnalyzingScreen()
    {
        InitializeComponent();
        AttachedToVisualTree += (_, _) => Start();
        DetachedFromVisualTree += (_, _) => Stop();
    }

    private void Start()
    {
        _startTime = DateTime.UtcNow;
        // Stops any earlier timer before replacing it, so a repeated attach leaves only one timer
        // ticking.
        _timer?.Stop();
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(33) };
        _timer.Tick += OnTick;
        _timer.Start();
    }

    private void Stop()
    {
        _timer?.Stop();
        _timer = null;
    }

    private void OnTick(object? sender, EventArgs e)
    {
        // Uses elapsed wall time rather than a tick count, so animation speed holds even when
        // ticks arrive late.
        double t = (DateTime.UtcNow - _startTime).TotalSeconds;

        // Spinner ring: ~5.1 s per revolution
        if (SpinnerRing?.RenderTransform is RotateTransform ring)
            ring.Angle = (t * 70.0) % 360;

        // Mascot breathing bob — gentle, noticeable
        if (MascotImage?.RenderTransform is TranslateTransform bob)
            bob.Y = Math.Sin(t * 2 * Math.PI * 0.4) * 4.0;

        // Phase dots: staggered glow
        var dots = new[] { Dot1, Dot2, Dot3 };
        for (int i = 0; i < dots.Length; i++)
        {
            // Each dot lags the previous by 0.40 rad, so the glow travels Dot1 to Dot3.
            double phase = Math.Sin(t * 1.6 - i * 0.40);
            // Maps the sine's -1 to 1 range onto opacity 0.30 to 1.0; for example, phase 0 gives
            // 0.65.
            dots[i].Opacity = 0.30 + 0.70 * ((phase + 1.0) / 2.0);
        }
    }
}
