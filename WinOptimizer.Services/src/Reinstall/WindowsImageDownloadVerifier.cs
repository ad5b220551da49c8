using System.Security.Cryptography;

namespace WinOptimizer.Services.Reinstall;

/// <summary>
/// SHA-256 helpers shared by the manifest trust, download and staging checks.
/// </summary>
public static class WindowsImageDownloadVerifier
{
    public static bool IsValidSha256(string? value) =>
        value is { Length: 64 } && value.All(Uri.IsHexDigit);

    /// <summary>
    /// Hashes the file as a stream, so an image of several gigabytes is never held in memory.
    /// Returns lower-case hex; the display name only goes into the error for a missing file.
    /// </summary>
    public static async Task<string> ComputeSha256Async(string path, string displayName, CancellationToken ct = default)
    {
        if (!File.Exists(path))
            throw new FileNotFoundException("Windows image file is missing: " + displayName + ".", path);
        await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read,
            80 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan);
        return Convert.ToHexStringLower(await SHA256.HashDataAsync(stream, ct).ConfigureAwait(false));
    }
}
