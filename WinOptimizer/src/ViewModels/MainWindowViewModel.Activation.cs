using System.Net.Http.Json;
using System.Text.Json;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace WinOptimizer.ViewModels;

public partial class MainWindowViewModel
{
    [ObservableProperty] private string _activationCode = "";
    [ObservableProperty] private bool _isActivating;
    [ObservableProperty] private string _activationMessage = "";

    /// <summary>
    /// Only digits count, so "1234-5678 9012" gives 12 and typed separators do no harm.
    /// </summary>
    private string ActivationDigits => new(ActivationCode.Where(char.IsDigit).ToArray());

    public string CodeProgressText => $"{ActivationDigits.Length}/12";
    public string CodeHint => T("Код із листа після покупки", "Код из письма после покупки", "The code from your purchase email",
        "Kod z e-maila po zakupie", "Kód z e-mailu po nákupu");
    /// <summary>
    /// Needs exactly 12 digits; a 13th digit disables the button again.
    /// </summary>
    public bool CanActivate => ActivationDigits.Length == 12 && !IsActivating;
    public bool HasActivationMessage => ActivationMessage.Length > 0;
    public IBrush ActivationMessageBrush { get; } = new SolidColorBrush(Color.Parse("#D92D20"));
    public string ActivateButtonText => IsActivating
        ? T("Перевіряю…", "Проверяю…", "Checking…", "Sprawdzam…", "Ověřuji…")
        : T("Активувати", "Активировать", "Activate", "Aktywuj", "Aktivovat");

    /// <summary>
    /// The counters derive from the code, so their changes are raised here; any edit also clears
    /// the last error.
    /// </summary>
    partial void OnActivationCodeChanged(string value)
    {
        ActivationMessage = "";
        OnPropertyChanged(nameof(CodeProgressText));
        OnPropertyChanged(nameof(CanActivate));
    }

    partial void OnIsActivatingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanActivate));
        OnPropertyChanged(nameof(ActivateButtonText));
    }

    partial void OnActivationMessageChanged(string value) => OnPropertyChanged(nameof(HasActivationMessage));

    /// <summary>
    /// Posts the code to the licence server; only its acceptance moves on to the analysis.
    /// </summary>
    [RelayCommand]
    private async Task ActivateAsync()
    {
        // Checked again because the command may run with a short code or while a check is in
        // flight.
        if (!CanActivate)
            return;
        IsActivating = true;
        try
        {
            using var response = await _http.PostAsJsonAsync(Settings.LicenseServerUri,
                new { code = ActivationDigits, machine = Environment.MachineName });
            // A non-success status counts as a refusal, not as an unreachable server.
            var answer = response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<LicenseAnswer>() : null;
            if (answer?.Accepted == true)
            {
                MainMenu.IsProOrOwner = answer.IsProOrOwner;
                // Cleared before the analysis so the button leaves its checking state; the finally
                // block sets the same value again.
                IsActivating = false;
                await StartAnalysisAsync();
                return;
            }
            ActivationMessage = T("Код не прийнято.", "Код не принят.", "The code was not accepted.",
                "Kod nie został przyjęty.", "Kód nebyl přijat.");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or JsonException
            or InvalidOperationException or UriFormatException or NotSupportedException)
        {
            // Only these transport, timeout, parsing and address failures show this message; other
            // exceptions pass to the caller.
            ActivationMessage = T("Сервер ліцензій недоступний. Перевірте з'єднання.",
                "Сервер лицензий недоступен. Проверьте соединение.",
                "The licence server cannot be reached. Check your connection.",
                "Serwer licencji jest niedostępny. Sprawdź połączenie.",
                "Licenční server není dostupný. Zkontrolujte připojení.");
        }
        finally
        {
            IsActivating = false;
        }
    }

    /// <summary>
    /// Read with the web JSON defaults, so field names match ignoring case.
    /// </summary>
    private sealed record LicenseAnswer(bool Accepted, bool IsProOrOwner);
}
