/*
 * Runs an activation screen. While it is attached to the visual tree, a timer animates a bobbing
 * mascot, a breathing background wash and a pulsing status dot. Typed codes are reduced to at most
 * twelve digits in dash-separated pairs.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using System.Linq;
using System.Text;

namespace WinOptimizer.Views.Screens;

public partial class ActivationScreen : UserControl
{
    private DispatcherTimer? _animTimer;
    /// <summary>
    /// Blocks re-entry: setting Text inside OnCodeChanged raises TextChanged again, and that nested
    /// call only refreshes the placeholder.
    /// </summary>
    private bool _formatting;
    private DateTime _startTime = DateTime.UtcNow;

    public ActivationScreen()
    {
        InitializeComponent();
        AttachedToVisualTree += (_, _) => Start();
        DetachedFromVisualTree += (_, _) => Stop();
    }

    private void Start()
    {
        _startTime = DateTime.UtcNow;
        // A 24 ms interval gives about 40 ticks per second.
        _animTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(24) };
        _animTimer.Tick += OnAnimTick;
        _animTimer.Start();
        UpdateActivationPlaceholder();
    }

    private void Stop() { _animTimer?.Stop(); _animTimer = null; }

    private void OnAnimTick(object? sender, EventArgs e)
    {
        var seconds = (DateTime.UtcNow - _startTime).TotalSeconds;
        // Bobs ±4 px with a period of about 3.3 s.
        if (MascotImage.RenderTransform is TranslateTransform translate) translate.Y = Math.Sin(seconds * 2 * Math.PI * 0.3) * 4;
        // Opacity swings between 0.58 and 0.74.
        AmbientWash.Opacity = 0.58 + (Math.Sin(seconds * 2 * Math.PI * 0.08) + 1) * 0.08;
        // Opacity swings between 0.72 and 1.0.
        OnlineDot.Opacity = 0.72 + (Math.Sin(seconds * 2 * Math.PI * 0.7) + 1) * 0.14;
    }

    private void OnCodeChanged(object? sender, TextChangedEventArgs e)
    {
        if (_formatting) { UpdateActivationPlaceholder(); return; }
        _formatting = true;
        try
        {
            var source = ActivationCodeBox.Text ?? "";
            var digits = new string(source.Where(char.IsDigit).ToArray());
            if (digits.Length > 12) digits = digits[..12];
            var sb = new StringBuilder();
            for (var i = 0; i < digits.Length; i++)
            {
                // Adds a dash before every even index, so 1234567 becomes 12-34-56-7.
                if (i > 0 && i % 2 == 0) sb.Append('-');
                sb.Append(digits[i]);
            }
            var formatted = sb.ToString();
            if (formatted != source)
            {
                ActivationCodeBox.Text = formatted;
                // Puts the caret after the reformatted text so typing continues at the end.
                ActivationCodeBox.CaretIndex = formatted.Length;
            }
        }
        finally { _formatting = false; UpdateActivationPlaceholder(); }
    }

    private void UpdateActivationPlaceholder() => ActivationPlaceholder.IsVisible = string.IsNullOrWhiteSpace(ActivationCodeBox.Text);
}
