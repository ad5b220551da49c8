using CommunityToolkit.Mvvm.ComponentModel;

namespace WinOptimizer.ViewModels;

/// <summary>
/// Common observable base for view models; it adds nothing to ObservableObject.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
