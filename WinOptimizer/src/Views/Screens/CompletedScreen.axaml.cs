/*
 * Runs this screen's idle animation only while it is attached to the visual tree, using a 24 ms
 * UI-thread timer that detaching stops. Each tick turns the seconds since the last start into sine
 * waves for position and opacity.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace WinOptimizer.Views.Screens
{
    public partial class CompletedScreen : UserControl
    {
        private DispatcherTimer? _animTimer;
        private DateTime _startTime = DateTime.UtcNow;

        public CompletedScreen()
        {
            InitializeComponent();
            AttachedToVisualTree += (_, _) => Start();
            DetachedFromVisualTree += (_, _) => Stop();
        }

        private void Start()
        {
            // Resetting here restarts every wave from phase zero on each reattach.
            _startTime = DateTime.UtcNow;
            _animTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromMilliseconds(24)
            };
            _animTimer.Tick += OnAnimTick;
            _animTimer.Start();
        }

        private void Stop()
        {
            _animTimer?.Stop();
            // Clearing the field lets the next Start build a fresh timer.
            _animTimer = null;
        }

        private void OnAnimTick(object? sender, EventArgs e)
        {
            // Each tick recomputes everything from elapsed time, so a late tick skips ahead
            // without drift. The mascot cycles at 0.30 Hz (about 3.3 s), the wash opacity spans
            // 0.54–0.70 and the dot spans 0.72–1.0.
            double elapsed = (DateTime.UtcNow - _startTime).TotalSeconds;

            // Float mascot gently (±4px)
            if (MascotImage.RenderTransform is TranslateTransform tt)
                tt.Y = Math.Sin(elapsed * Math.PI * 2.0 * 0.30) * 4.0;

            // Breathe ambient wash
            AmbientWash.Opacity = 0.54 + (Math.Sin(elapsed * Math.PI * 2.0 * 0.08) + 1.0) * 0.08;

            // Pulse online dot
            OnlineDot.Opacity = 0.72 + (Math.Sin(elapsed * Math.PI * 2.0 * 0.70) + 1.0) * 0.14;
        }
    }
}
