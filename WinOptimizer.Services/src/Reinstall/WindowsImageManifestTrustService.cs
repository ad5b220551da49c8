using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using WinOptimizer.Core.Models.Reinstall;

namespace WinOptimizer.Services.Reinstall;

/// <summary>
/// Loads a signed image manifest for staging, trying the network first, then the on-disk cache,
/// then the copy embedded in the assembly, and returns the first that verifies.
/// </summary>
public sealed class WindowsImageManifestTrustService
{
    private const string BundledResourceName = "WinFlow.WindowsImageManifest.Signed";
    private const int MaximumSignedBytes = 1024 * 1024;
    private readonly HttpClient _client;
    private readonly string _cacheRoot;

    public WindowsImageManifestTrustService(HttpClient? client = null, string? cacheRoot = null)
    {
        // Redirects are off so the signed manifest is fetched only from the exact host given by
        // the manifest URI.
        _client = client ?? new HttpClient(new HttpClientHandler
        {
            AllowAutoRedirect = false
        });
        var common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
        _cacheRoot = cacheRoot ?? Path.Combine(string.IsNullOrWhiteSpace(common)
            ? Path.GetTempPath()
            : common, "WinFlow", "CleanReinstall", "SignedManifests");
    }

    public async Task<WindowsImageManifest> LoadTrustedForStagingAsync(
        WindowsImageManifest previewManifest,
        CancellationToken ct = default)
    {
        // With no URI the preview manifest is used unchanged, unless it claims to need the
        // network.
        if (string.IsNullOrWhiteSpace(previewManifest.Source.ManifestUri))
        {
            if (previewManifest.Source.RequiresNetwork)
            {
                throw new InvalidDataException("Remote Windows image manifest has no source URI.");
            }

            return previewManifest;
        }

        if (!Uri.TryCreate(previewManifest.Source.ManifestUri, UriKind.Absolute, out var manifestUri) ||
            (manifestUri.Scheme != Uri.UriSchemeHttp && manifestUri.Scheme != Uri.UriSchemeHttps) ||
            !string.IsNullOrEmpty(manifestUri.UserInfo))
        {
            throw new InvalidDataException("Windows image manifest source URI is invalid.");
        }

        // The cache and state file names come from the SHA-256 of the normalized URI, so each
        // source has its own files and the names are always safe for the file system.
        var stableKey = Convert.ToHexString(SHA256.HashData(
            Encoding.UTF8.GetBytes(manifestUri.ToString())));
        var cachePath = Path.Combine(_cacheRoot, stableKey + ".signed.json");
        var statePath = Path.Combine(_cacheRoot, stableKey + ".state.json");
        // A corrupt or inconsistent state file throws here, before any candidate is tried.
        var state = await ReadStateAsync(statePath, ct).ConfigureAwait(false);
        var candidates = new List<(byte[] Bytes, bool FromNetwork)>();
        try
        {
            // Fetch and cache-read failures are swallowed so the next source can be tried;
            // cancellation still propagates.
            candidates.Add((await FetchSignedAsync(manifestUri, ct).ConfigureAwait(false), true));
        }
        catch (Exception) when (!ct.IsCancellationRequested)
        {
        }

        if (File.Exists(cachePath))
        {
            try
            {
                candidates.Add((await File.ReadAllBytesAsync(cachePath, ct).ConfigureAwait(false), false));
            }
            catch (Exception) when (!ct.IsCancellationRequested)
            {
            }
        }

        candidates.Add((ReadBundledSignedBytes(), false));
        foreach (var candidate in candidates)
        {
            ct.ThrowIfCancellationRequested();
            VerifiedManifest verified;
            WindowsImageManifest? manifest;
            try
            {
                // The saved sequence and hash go into verification to reject rollback to an older
                // manifest.
                verified = SignedWindowsImageManifest.VerifyTrusted(
                    candidate.Bytes, state.Sequence, state.Sha256);
                manifest = JsonSerializer.Deserialize<WindowsImageManifest>(verified.ManifestBytes, JsonOptions);
                // A signed manifest for a different URI, or a placeholder, is skipped, so a valid
                // signature alone cannot substitute another source's list.
                if (manifest is null || manifest.IsPlaceholder ||
                    !string.Equals(manifest.Source.ManifestUri, manifestUri.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
            }
            catch (Exception ex) when (ex is JsonException or InvalidDataException or FormatException or
                ArgumentOutOfRangeException or CryptographicException)
            {
                continue;
            }

            Directory.CreateDirectory(_cacheRoot);
            // Only network bytes are written to the cache; cached and bundled bytes already live
            // elsewhere.
            if (candidate.FromNetwork)
            {
                await WriteAtomicallyAsync(cachePath, candidate.Bytes, ct).ConfigureAwait(false);
            }

            // State only moves forward, or is set the first time when no hash has been saved.
            if (verified.Sequence > state.Sequence || string.IsNullOrEmpty(state.Sha256))
            {
                var nextState = new ManifestSequenceState(verified.Sequence, verified.Sha256);
                await WriteAtomicallyAsync(
                    statePath,
                    JsonSerializer.SerializeToUtf8Bytes(nextState),
                    ct).ConfigureAwait(false);
            }

            return manifest;
        }

        // Reached when every candidate failed verification or was skipped, including the bundled
        // one.
        throw new InvalidDataException("A valid signed Windows image manifest is unavailable or expired.");
    }

    private async Task<byte[]> FetchSignedAsync(Uri manifestUri, CancellationToken ct)
    {
        var builder = new UriBuilder(manifestUri);
        // Example: "/images/list.json" becomes "/images/list.signed.json"; "/images/list" becomes
        // "/images/list.signed.json".
        builder.Path = builder.Path.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
            ? builder.Path[..^5] + ".signed.json"
            : builder.Path + ".signed.json";
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
        // The 15 second limit covers the headers and the body read, not only the connection.
        timeout.CancelAfter(TimeSpan.FromSeconds(15));
        using var response = await _client.GetAsync(
            builder.Uri,
            HttpCompletionOption.ResponseHeadersRead,
            timeout.Token).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        // A declared length is rejected early; a missing or false header is still caught by the
        // loop limit below.
        if (response.Content.Headers.ContentLength > MaximumSignedBytes)
        {
            throw new InvalidDataException("Signed manifest is too large.");
        }

        await using var stream = await response.Content.ReadAsStreamAsync(timeout.Token).ConfigureAwait(false);
        using var buffer = new MemoryStream();
        var chunk = new byte[16 * 1024];
        while (true)
        {
            var read = await stream.ReadAsync(chunk.AsMemory(), timeout.Token).ConfigureAwait(false);
            if (read == 0)
            {
                return buffer.ToArray();
            }

            // Checked before writing, so the buffer never exceeds 1 MiB even when the server sends
            // more than it declared.
            if (buffer.Length + read > MaximumSignedBytes)
            {
                throw new InvalidDataException("Signed manifest is too large.");
            }

            buffer.Write(chunk, 0, read);
        }
    }

    private static byte[] ReadBundledSignedBytes()
    {
        using var stream = typeof(WindowsImageManifestTrustService).Assembly
            .GetManifestResourceStream(BundledResourceName)
            ?? throw new InvalidDataException("Bundled signed Windows image manifest is missing.");
        using var buffer = new MemoryStream();
        stream.CopyTo(buffer);
        return buffer.ToArray();
    }

    private static async Task<ManifestSequenceState> ReadStateAsync(string path, CancellationToken ct)
    {
        if (!File.Exists(path))
        {
            // Sequence 0 with an empty hash means no manifest has been accepted yet.
            return new ManifestSequenceState(0, "");
        }

        var state = JsonSerializer.Deserialize<ManifestSequenceState>(
            await File.ReadAllBytesAsync(path, ct).ConfigureAwait(false));
        // A positive sequence must carry a valid hash; sequence 0 may have none.
        if (state is null || state.Sequence < 0 ||
            (state.Sequence > 0 && !WindowsImageDownloadVerifier.IsValidSha256(state.Sha256)))
        {
            throw new InvalidDataException("Saved Windows image manifest sequence is invalid.");
        }

        return state;
    }

    private static async Task WriteAtomicallyAsync(string path, byte[] bytes, CancellationToken ct)
    {
        // A unique temporary name keeps concurrent writers from sharing a file; the move then
        // replaces the target in one step, so readers see old or new bytes, never a partial file.
        var temporaryPath = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            await File.WriteAllBytesAsync(temporaryPath, bytes, ct).ConfigureAwait(false);
            File.Move(temporaryPath, path, overwrite: true);
        }
        finally
        {
            // Cleans up the temporary file when the write or move failed.
            if (File.Exists(temporaryPath))
            {
                File.Delete(temporaryPath);
            }
        }
    }

    private sealed record ManifestSequenceState(long Sequence, string Sha256);

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true) }
    };
}
