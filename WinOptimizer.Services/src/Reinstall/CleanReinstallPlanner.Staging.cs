using WinOptimizer.Core.Models.Reinstall;

namespace WinOptimizer.Services.Reinstall;

public sealed partial class CleanReinstallPlanner
{
    /// <summary>
    /// Lists what staging would copy and whether it could: the draft artifacts, and with a manifest
    /// the chosen edition's image files and the chosen language's packs, taken from the local
    /// download folder where a verification says where they are.
    /// </summary>
    public CleanReinstallStagingPlan BuildStagingDryRun(
        CleanReinstallSystemReport report,
        CleanReinstallInstallPlan plan,
        CleanReinstallArtifactSet? artifacts = null,
        WindowsImageManifest? imageManifest = null,
        WindowsImageVerificationResult? imageVerification = null)
    {
        // The plan's partition wins; the report's is used only when the plan has none.
        var source = plan.StagingSourcePartition ?? report.StagingSourcePartition;
        // Without a source partition, the available bytes are 0 and the proposed root stays empty.
        var staging = new CleanReinstallStagingPlan
        {
            RequiredBytes = report.RequiredStagingBytes,
            AvailableBytes = source?.FreeBytes ?? 0,
            SourcePartition = source,
            ProposedRoot = source is null ? "" : $"{source.DriveLetter}:\\WinFlowStaging\\{plan.OperationId}",
            NetworkDriverSafetyPack = plan.NetworkDriverSafetyPack
        };

        // Artifacts go under a WinFlow folder, the folder name the first-logon task points to.
        foreach (var file in artifacts?.Files ?? [])
        {
            staging.Files.Add(new CleanReinstallStagingFile
            {
                SourcePath = file.FullPath,
                DestinationRelativePath = Path.Combine("WinFlow", file.RelativePath),
                SizeBytes = file.SizeBytes,
                ExpectedSha256 = file.Sha256,
                Role = "Artifact"
            });
        }

        if (imageManifest is not null)
        {
            var (edition, images, packs) = SelectImages(imageManifest, plan.Options);
            // Null only when no edition has the chosen id and none is marked default.
            if (edition is null)
            {
                staging.Warnings.Add($"The image manifest has no edition {plan.Options.Edition}.");
            }
            else
            {
                // Finds the local copy by relative path, ignoring case. Without a verification, or
                // with no match, the source is empty and is reported below as not downloaded.
                string LocalPath(string relativePath) => imageVerification?.Files
                    .FirstOrDefault(s => s.File.RelativePath.Equals(relativePath, StringComparison.OrdinalIgnoreCase))?.LocalPath ?? "";
                foreach (var image in images)
                {
                    staging.Files.Add(new CleanReinstallStagingFile
                    {
                        SourcePath = LocalPath(image.RelativePath), DestinationRelativePath = image.RelativePath,
                        Required = image.Required, IsManifestImage = true, SizeBytes = image.SizeBytes,
                        ExpectedSha256 = image.Sha256, ImageId = image.ImageId, Role = image.Role.ToString()
                    });
                }
                foreach (var pack in packs)
                {
                    staging.Files.Add(new CleanReinstallStagingFile
                    {
                        SourcePath = LocalPath(pack.RelativePath), DestinationRelativePath = pack.RelativePath,
                        IsManifestImage = true, SizeBytes = pack.SizeBytes, ExpectedSha256 = pack.Sha256,
                        ImageId = pack.ImageId, Role = "LanguagePack", LanguageTag = pack.LanguageTag, PackageType = pack.PackageType
                    });
                }
                // Only manifest files are checked here; an artifact always has a source path.
                foreach (var missing in staging.Files.Where(f => f.IsManifestImage && f.SourcePath.Length == 0))
                    staging.Warnings.Add("Not downloaded yet: " + missing.DestinationRelativePath);
            }
        }

        // Sizes come from the manifest and the artifact list, not from the disk.
        var filesBytes = staging.Files.Sum(f => f.SizeBytes);
        staging.PlannedActions.Add($"Create {(staging.ProposedRoot.Length > 0 ? staging.ProposedRoot : "the staging folder")}");
        // Example: 26,843,545,600 bytes shows as "25600 MiB", with at most one decimal.
        staging.PlannedActions.Add($"Copy {staging.Files.Count} file(s), {filesBytes / (1024d * 1024):0.#} MiB");
        if (staging.Files.Any(f => f.IsManifestImage))
            staging.PlannedActions.Add("Check the SHA-256 of every Windows image before copying it");
        if (plan.NetworkDriverSafetyPack.DriverInfNames.Count > 0)
            staging.PlannedActions.Add($"Export {plan.NetworkDriverSafetyPack.DriverInfNames.Count} network driver package(s)");
        staging.Warnings.Add("Dry run: nothing is copied or changed.");

        // Needs the required bytes plus the headroom. Example: with the default 25 GiB need, the
        // free space must be 25 GiB plus EstimatedMinimumFreeBytesAfterStaging.
        var enoughRoom = source is not null
            && staging.AvailableBytes >= staging.RequiredBytes + report.EstimatedMinimumFreeBytesAfterStaging;
        // A missing confirmation does not stop staging; only blockers and lack of room do.
        staging.CanPrepare = enoughRoom && plan.BlockerCount == 0;
        staging.Status = staging.CanPrepare ? "ready" : "blocked";
        // When both apply, lack of room is the reason given rather than the blockers.
        staging.Reason = !enoughRoom ? "No partition has room for staging."
            : plan.BlockerCount > 0 ? plan.NonExecutableReason
            : "Staging could be prepared.";
        return staging;
    }

    /// <summary>
    /// What the chosen install needs from a manifest: the edition of the options (by id, else the
    /// default one), its image files and the language packs of the chosen language. The staging
    /// dry run and the download check both take their files from here, so they always agree.
    /// </summary>
    public static (WindowsImageEdition? Edition, List<WindowsImageFile> Files, List<WindowsImageLanguagePack> Packs) SelectImages(
        WindowsImageManifest manifest, CleanReinstallOptions options)
    {
        // An edition whose id matches the chosen Edition wins, so "Auto" takes the default edition
        // unless some edition has the id Auto.
        var edition = manifest.Editions.FirstOrDefault(e => e.Id.Equals(options.Edition, StringComparison.OrdinalIgnoreCase))
            ?? manifest.Editions.FirstOrDefault(e => e.IsDefault);
        if (edition is null)
            return (null, [], []);
        // Files and packs belong to the edition by ImageId, compared with case. Packs must also
        // match the language tag, ignoring case.
        return (edition,
            manifest.Files.Where(f => f.ImageId == edition.ImageId).ToList(),
            manifest.LanguagePacks.Where(p => p.ImageId == edition.ImageId
                && p.LanguageTag.Equals(options.Language, StringComparison.OrdinalIgnoreCase)).ToList());
    }
}
