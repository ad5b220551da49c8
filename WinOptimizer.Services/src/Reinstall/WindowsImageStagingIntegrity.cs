using WinOptimizer.Core.Models.Reinstall;

namespace WinOptimizer.Services.Reinstall;

/// <summary>
/// Re-hashes manifest images just before staging to catch files changed after download.
/// </summary>
public static class WindowsImageStagingIntegrity
{
    /// <summary>
    /// Returns an empty string when every image passes, otherwise the first failure message; it
    /// stops at the first problem.
    /// </summary>
    public static async Task<string> VerifyAsync(
        IEnumerable<CleanReinstallStagingFile> files,
        CancellationToken ct = default)
    {
        foreach (var file in files.Where(item => item.IsManifestImage))
        {
            ct.ThrowIfCancellationRequested();
            if (string.IsNullOrWhiteSpace(file.SourcePath) || !File.Exists(file.SourcePath))
            {
                // A missing optional image is skipped, but a present one must still match its
                // hash.
                if (!file.Required)
                {
                    continue;
                }

                return "Required Windows image is missing: " + file.DestinationRelativePath + ".";
            }

            if (!WindowsImageDownloadVerifier.IsValidSha256(file.ExpectedSha256))
            {
                return "Windows image has no valid SHA-256: " + file.DestinationRelativePath + ".";
            }

            try
            {
                var actual = await WindowsImageDownloadVerifier.ComputeSha256Async(
                    file.SourcePath, file.DestinationRelativePath, ct: ct).ConfigureAwait(false);
                // Hex case may differ between the computed and expected hash, so comparison
                // ignores case.
                if (!actual.Equals(file.ExpectedSha256, StringComparison.OrdinalIgnoreCase))
                {
                    return "Windows image changed before staging: " + file.DestinationRelativePath + ".";
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                return "Cannot verify Windows image before staging: " + file.DestinationRelativePath + ".";
            }
        }

        return "";
    }
}
