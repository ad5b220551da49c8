/*
 * Enumerations for clean-reinstall planning: firmware mode, readiness and issue severity,
 * partition roles, image file roles and image source types. Unknown is the first member of four of
 * them, so it is the default value of an unset field.
 */
namespace WinOptimizer.Core.Enums;

public enum FirmwareMode
{
    Unknown,
    Bios,
    Uefi
}

public enum CleanReinstallReadiness
{
    Ready,
    NeedsAttention,
    Blocked
}

public enum CleanReinstallIssueSeverity
{
    Info,
    Warning,
    Blocker
}

public enum ReinstallPartitionRole
{
    Unknown,
    Windows,
    EfiSystem,
    MicrosoftReserved,
    Recovery,
    Data,
    StagingSource
}

public enum WindowsImageFileRole
{
    Unknown,
    InstallImage,
    BootImage,
    BootSdi,
    WinPeImage,
    LanguagePack,
    LocalExperiencePack,
    FeatureOnDemandPack,
    NetworkDriverPack,
    DriverPack,
    Metadata
}

public enum WindowsImageSourceType
{
    Unknown,
    LocalManifest,
    VpsCdn,
    MicrosoftCdnAdapter,
    LocalFile
}
