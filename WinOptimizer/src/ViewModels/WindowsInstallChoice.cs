namespace WinOptimizer.ViewModels;

public class WindowsInstallChoice
{
    public string Id { get; set; } = "";
    public string DisplayName { get; set; } = "";
    public string ShortDisplayName { get; set; } = "";
    /// <summary>
    /// Defaults to "Auto" and x64 when no edition or architecture is set.
    /// </summary>
    public string EditionId { get; set; } = "Auto";
    public string Version { get; set; } = "";
    public string Architecture { get; set; } = "x64";
    public string DefaultLanguage { get; set; } = "";
    public bool IsLanguageCompatible { get; set; } = true;
    public bool IsBootCompatible { get; set; } = true;
    public bool IsRecommended { get; set; }
    public bool IsAvailableInManifest { get; set; }
    public bool UsesBaseLanguageFallback { get; set; }
    public string Detail { get; set; } = "";

    /// <summary>
    /// Shown wherever the choice is rendered as text, such as a plain combo box. The short name is
    /// preferred, and a blank or whitespace-only one falls back to DisplayName.
    /// </summary>
    public override string ToString()
    {
        return string.IsNullOrWhiteSpace(ShortDisplayName) ? DisplayName : ShortDisplayName;
    }
}
