using System.ComponentModel;
using Avalonia.Controls;
using WinOptimizer.ViewModels;
using WinOptimizer.Views.Screens;

namespace WinOptimizer.Views;

public partial class MainWindow : Window
{
    private MainWindowViewModel? _vm;

    public MainWindow()
    {
        InitializeComponent();
        // The old view model is unsubscribed before the new one is taken, so a replaced
        // DataContext never leaves two view models driving the window.
        DataContextChanged += (_, _) =>
        {
            if (_vm is not null) _vm.PropertyChanged -= OnVmPropertyChanged;
            _vm = DataContext as MainWindowViewModel;
            if (_vm is not null) _vm.PropertyChanged += OnVmPropertyChanged;
            ShowScreen();
        };
    }

    private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a CurrentScreen notification rebuilds the screen. The all-properties notification
        // (empty name) that the view model also raises is ignored here.
        if (e.PropertyName == nameof(MainWindowViewModel.CurrentScreen))
            ShowScreen();
        else if (e.PropertyName == nameof(MainWindowViewModel.IsClosing) && _vm?.IsClosing == true)
            Close();
    }

    /// <summary>
    /// A new screen per switch, so each screen's attach and detach hooks start and stop its timers.
    /// </summary>
    private void ShowScreen()
    {
        // A null view model or an unmapped screen leaves the window blank.
        Content = _vm?.CurrentScreen switch
        {
            AppScreen.Language => new LanguageScreen(),
            AppScreen.Activation => new ActivationScreen(),
            AppScreen.Analyzing => new AnalyzingScreen(),
            AppScreen.Main => new MainScreen(),
            AppScreen.LanguagePackDownload => new LanguagePackDownloadScreen(),
            AppScreen.InstallPhase1 => new InstallPhase1Screen(),
            AppScreen.AppInstallation => new AppInstallationScreen(),
            AppScreen.Completed => new CompletedScreen(),
            AppScreen.Error => new ErrorScreen(),
            _ => null
        };
    }
}
