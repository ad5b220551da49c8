using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace WinOptimizer.ViewModels;

public partial class MainWindowViewModel
{
    private AppScreen _failedStage;
    private Func<Task>? _retryFailedStage;
    [ObservableProperty] private string _errorDetail = "";

    /// <summary>
    /// Any other stage, such as the analysis, gets the analysis title.
    /// </summary>
    private string ErrorTitle => _failedStage switch
    {
        AppScreen.LanguagePackDownload => T("Не вдалося завантажити файли Windows", "Не удалось загрузить файлы Windows",
            "The Windows files could not be downloaded", "Nie udało się pobrać plików Windows", "Soubory Windows se nepodařilo stáhnout"),
        AppScreen.InstallPhase1 => T("Не вдалося підготувати переустановку", "Не удалось подготовить переустановку",
            "The reinstall could not be prepared", "Nie udało się przygotować reinstalacji", "Přeinstalaci se nepodařilo připravit"),
        _ => T("Не вдалося проаналізувати ПК", "Не удалось проанализировать ПК", "The PC could not be analysed",
            "Nie udało się przeanalizować komputera", "Počítač se nepodařilo analyzovat")
    };

    public string Description => ErrorDetail;
    public string ActionLabel => T("Спробувати ще раз", "Попробовать снова", "Try again", "Spróbuj ponownie", "Zkusit znovu");

    /// <summary>
    /// Stage and retry are stored before the screen switches, so Try again reruns the stage that
    /// failed.
    /// </summary>
    private void ShowError(AppScreen stage, Exception ex, Func<Task> retry)
    {
        _failedStage = stage;
        _retryFailedStage = retry;
        ErrorDetail = ex.Message;
        CurrentScreen = AppScreen.Error;
    }

    /// <summary>
    /// Does nothing until an error has been recorded.
    /// </summary>
    [RelayCommand]
    private Task RetryAsync() => _retryFailedStage?.Invoke() ?? Task.CompletedTask;
}
