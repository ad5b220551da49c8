using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace WinOptimizer.Services.Reinstall;

public sealed record VerifiedManifest(byte[] ManifestBytes, long Sequence, string Sha256);

/// <summary>
/// A signed envelope around a manifest: {"sequence", "expiresAtUtc", "manifest" (base64),
/// "signature" (base64 ECDSA P-256 over SHA-256, IEEE P1363)}. The signature covers the header
/// line "WinFlow.WindowsImageManifest.v1\n{sequence}\n{expiresAtUtc}\n" followed by the manifest
/// bytes, so neither the sequence nor the expiry can be changed without breaking it.
/// </summary>
public static class SignedWindowsImageManifest
{
    // Only the public half ships; the private key that signed the bundled and stand-in manifests
    // was made for them and kept out of the repository.
    private const string PublicKeySpki =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEld5utLdXKvbpMes16r2pYEKuGzgkPV+WQEvWOlnZZWwkMr+XZExklwRo1tZRZDK50mXN1lEO6Qi5thSZItJzvQ==";

    public static VerifiedManifest VerifyTrusted(byte[] signedBytes, long savedSequence, string savedSha256)
    {
        ArgumentNullException.ThrowIfNull(signedBytes);
        var envelope = JsonSerializer.Deserialize<Envelope>(signedBytes, JsonOptions);
        if (envelope?.ExpiresAtUtc is not { } expiresText || envelope.Manifest is null || envelope.Signature is null)
            throw new InvalidDataException("Signed Windows image manifest is incomplete.");
        var sequence = envelope.Sequence;
        var manifest = Convert.FromBase64String(envelope.Manifest);
        var signature = Convert.FromBase64String(envelope.Signature);

        using var key = ECDsa.Create();
        key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(PublicKeySpki), out _);
        var header = Encoding.UTF8.GetBytes($"WinFlow.WindowsImageManifest.v1\n{sequence}\n{expiresText}\n");
        if (!key.VerifyData((byte[])[.. header, .. manifest], signature, HashAlgorithmName.SHA256))
            throw new CryptographicException("Windows image manifest signature is invalid.");

        var expires = DateTime.Parse(expiresText, System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal);
        if (expires <= DateTime.UtcNow)
            throw new InvalidDataException("Windows image manifest has expired.");

        var sha256 = Convert.ToHexStringLower(SHA256.HashData(manifest));
        // An older sequence is a rollback; the same sequence must carry the very manifest that was
        // accepted before.
        if (sequence < savedSequence)
            throw new InvalidDataException("Windows image manifest is older than the one already accepted.");
        if (sequence == savedSequence && !string.IsNullOrEmpty(savedSha256)
            && !sha256.Equals(savedSha256, StringComparison.OrdinalIgnoreCase))
            throw new InvalidDataException("Windows image manifest differs from the accepted one of the same sequence.");

        return new VerifiedManifest(manifest, sequence, sha256);
    }

    private sealed record Envelope(long Sequence, string? ExpiresAtUtc, string? Manifest, string? Signature);

    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };
}
