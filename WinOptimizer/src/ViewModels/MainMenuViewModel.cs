using CommunityToolkit.Mvvm.ComponentModel;

namespace WinOptimizer.ViewModels;

/// <summary>
/// Account state that the licence server's answer sets.
/// </summary>
public partial class MainMenuViewModel : ViewModelBase
{
    [ObservableProperty] private bool _isProOrOwner;
}
