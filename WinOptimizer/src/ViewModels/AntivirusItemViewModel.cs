using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using WinOptimizer.Services.Analysis;

namespace WinOptimizer.ViewModels;

public partial class AntivirusItemViewModel : ObservableObject
{
    [ObservableProperty] private bool _isRemoved;
    [ObservableProperty] private bool _isRemoving;

    public DetectedAntivirus Data { get; }

    public string DisplayName => Data.DisplayName;

    /// <summary>
    /// CanRemove is computed, so every change to IsRemoving or IsRemoved must raise its
    /// notification by hand.
    /// </summary>
    public bool CanRemove => !IsRemoving && !IsRemoved;

    [ObservableProperty] private string _statusIcon = "⏳";
    [ObservableProperty] private IBrush _statusColor = new SolidColorBrush(Color.Parse("#FF8C00"));

    public AntivirusItemViewModel(DetectedAntivirus data)
    {
        Data = data;
    }

    /// <summary>
    /// Clears IsRemoving after setting IsRemoved, so the hourglass branch in OnIsRemovingChanged
    /// never overwrites the checkmark.
    /// </summary>
    public void MarkRemoved()
    {
        IsRemoved = true;
        IsRemoving = false;
        StatusIcon = "\u2705";
        StatusColor = new SolidColorBrush(Color.Parse("#2E7D32"));
        OnPropertyChanged(nameof(CanRemove));
    }

    partial void OnIsRemovedChanged(bool value)
    {
        OnPropertyChanged(nameof(CanRemove));
    }

    partial void OnIsRemovingChanged(bool value)
    {
        OnPropertyChanged(nameof(CanRemove));
        // Only a start of removal resets the icon; finishing leaves whatever MarkRemoved set.
        if (value) StatusIcon = "\u23f3";
    }
}
