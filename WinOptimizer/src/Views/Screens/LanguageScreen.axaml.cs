/*
 * Animates a language-choice screen by cycling through the five rows of Copy, typing each title
 * and then its instruction one character at a time, holding the finished text, and then moving to
 * the next row. A single DispatcherTimer, created when the control joins the visual tree and
 * stopped when it leaves, drives the typing and three sine-based ambient effects. Typing state
 * lives in fields shared by OnAnimTick, TypeCopy and ApplyTypedCopy.
 */
using System;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;

namespace WinOptimizer.Views.Screens;

public partial class LanguageScreen : UserControl
{
    /// <summary>
    /// Each row is one localized copy set; the cycle wraps by modulo, so rows can be added without
    /// other changes.
    /// </summary>
    private static readonly (string Step, string Title, string Instruction, string Helper)[] Copy =
    [
        ("Step 1", "Choose language", "Choose the language for Flow and the Windows installation.", "One simple choice, then Flow will continue."),
        ("Крок 1", "Оберіть мову", "Оберіть мову для Flow і майбутньої Windows.", "Один простий вибір, і Flow продовжить."),
        ("Шаг 1", "Выберите язык", "Выберите язык для Flow и будущей Windows.", "Один простой выбор, и Flow продолжит."),
        ("Krok 1", "Wybierz język", "Wybierz język dla Flow i instalowanej Windows.", "Jeden wybór, potem Flow przejdzie dalej."),
        ("Krok 1", "Vyberte jazyk", "Vyberte jazyk pro Flow a instalovaný Windows.", "Jedna volba a Flow pokračuje.")
    ];

    private DateTime _startTime = DateTime.UtcNow;
    private DispatcherTimer? _animTimer;
    private DateTime _nextTypeTick = DateTime.UtcNow;
    private DateTime _holdUntil;
    private TypeState _typeState = TypeState.Typing;
    private int _copyIndex;
    private int _charIndex;

    public LanguageScreen()
    {
        InitializeComponent();
        StepLine.Text = Copy[0].Step;
        HelperLine.Text = Copy[0].Helper;
        // Each attach resets the cycle to row 0 with empty text.
        AttachedToVisualTree += (_, _) => Start();
        DetachedFromVisualTree += (_, _) => Stop();
    }

    private void Start()
    {
        _startTime = DateTime.UtcNow;
        _nextTypeTick = DateTime.UtcNow;
        _holdUntil = DateTime.UtcNow;
        _typeState = TypeState.Typing;
        _copyIndex = 0;
        _charIndex = 0;
        TitleText.Text = "";
        InstructionText.Text = "";
        StepLine.Text = Copy[0].Step;
        HelperLine.Text = Copy[0].Helper;

        // The 24 ms tick sets how smooth the sine effects are, while _nextTypeTick paces the
        // typing, so at most one character appears per tick.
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
        var now = DateTime.UtcNow;
        var elapsedSeconds = (now - _startTime).TotalSeconds;
        TypeCopy(now);

        if (MascotImage.RenderTransform is TranslateTransform translate)
        {
            // Bobs up and down by 4 px at 0.30 Hz, about one cycle every 3.3 s, but only when the
            // transform is a TranslateTransform.
            translate.Y = Math.Sin(elapsedSeconds * Math.PI * 2 * 0.30) * 4.0;
        }

        // The sine is shifted into 0..2, so opacity ranges from 0.58 to 0.74.
        AmbientWash.Opacity = 0.58 + ((Math.Sin(elapsedSeconds * Math.PI * 2 * 0.08) + 1.0) * 0.08);
        // This ranges from 0.72 to 1.0.
        OnlineDot.Opacity = 0.72 + ((Math.Sin(elapsedSeconds * Math.PI * 2 * 0.70) + 1.0) * 0.14);
    }

    private void TypeCopy(DateTime now)
    {
        // One counter, _charIndex, runs across the title and then the instruction.
        var (_, title, instruction, _) = Copy[_copyIndex];
        var titleLength = title.Length;
        var instructionLength = instruction.Length;
        var total = titleLength + instructionLength;

        switch (_typeState)
        {
            case TypeState.Typing:
                if (now < _nextTypeTick)
                {
                    return;
                }

                _charIndex++;
                ApplyTypedCopy(title, instruction, titleLength);
                // Title characters come every 54 ms and instruction characters every 18 ms; for
                // the English row, 15 title characters and 58 instruction characters take roughly
                // 0.8 s and 1.0 s.
                _nextTypeTick = now.AddMilliseconds(_charIndex <= titleLength ? 54 : 18);

                if (_charIndex >= total)
                {
                    _typeState = TypeState.Holding;
                    // The finished text stays for 1.7 s before the next language starts.
                    _holdUntil = now.AddMilliseconds(1700);
                }

                break;

            case TypeState.Holding:
                if (now >= _holdUntil)
                {
                    // After the last row this wraps to 0, and the 180 ms delay pauses before the
                    // first character.
                    _copyIndex = (_copyIndex + 1) % Copy.Length;
                    _charIndex = 0;
                    TitleText.Text = "";
                    InstructionText.Text = "";
                    StepLine.Text = Copy[_copyIndex].Step;
                    HelperLine.Text = Copy[_copyIndex].Helper;
                    _typeState = TypeState.Typing;
                    _nextTypeTick = now.AddMilliseconds(180);
                }

                break;
        }
    }

    private void ApplyTypedCopy(string title, string instruction, int titleLength)
    {
        if (_charIndex <= titleLength)
        {
            // _charIndex is at most titleLength here, so the slice stays in range.
            TitleText.Text = title[..Math.Max(_charIndex, 0)];
            InstructionText.Text = "";
            return;
        }

        TitleText.Text = title;
        var instructionCount = _charIndex - titleLength;
        // Clamping keeps the slice in range even if _charIndex goes past the total.
        var safeInstructionCount = Math.Min(instructionCount, instruction.Length);
        InstructionText.Text = instruction[..Math.Max(safeInstructionCount, 0)];
    }

    private enum TypeState
    {
        Typing,
        Holding
    }
}
