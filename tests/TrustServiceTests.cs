using System.Net;
using System.Text.Json.Nodes;
using WinOptimizer.Core.Models.Reinstall;
using WinOptimizer.Services.Reinstall;
using Xunit;

namespace WinFlow.Tests;

public class TrustServiceTests : IDisposable
{
    private const string ShippedUri = "https://cdn.winflow.example/windows/manifest.json";
    private readonly string _cache = Directory.CreateTempSubdirectory("winflow-trust").FullName;
    private readonly CdnHandler _handler = new();
    private static readonly byte[] StubSigned = File.ReadAllBytes(Path.Combine(TestMachine.Root, "stubs", "cdn", "manifest.signed.json"));
    private static readonly byte[] BundledSigned = File.ReadAllBytes(Path.Combine(TestMachine.Root, "WinOptimizer.Services", "WindowsImageManifest.signed.json"));

    public void Dispose() => Directory.Delete(_cache, true);

    private Task<WindowsImageManifest> LoadAsync(string uri) =>
        new WindowsImageManifestTrustService(new HttpClient(_handler), _cache)
            .LoadTrustedForStagingAsync(new WindowsImageManifest { Source = new() { ManifestUri = uri, Type = WinOptimizer.Core.Enums.WindowsImageSourceType.VpsCdn } });

    private void Serve(byte[]? bytes) => _handler.Override = _ => bytes is null
        ? throw new HttpRequestException("offline")
        : new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) };

    private void SaveState(string uri, long sequence, string sha)
    {
        var key = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(new Uri(uri).ToString())));
        File.WriteAllText(Path.Combine(_cache, key + ".state.json"), $"{{\"Sequence\":{sequence},\"Sha256\":\"{sha}\"}}");
    }

    [Fact]
    public async Task GoodNetworkManifestIsReturnedCachedAndItsSequenceSaved_ThenCacheServesOffline()
    {
        var manifest = await LoadAsync(TestMachine.StubManifestUri);
        Assert.Equal(TestMachine.StubManifestUri, manifest.Source.ManifestUri);
        Assert.Equal(4, manifest.Editions.Count);
        Assert.Contains("/windows/manifest.signed.json", _handler.Requested);
        var state = JsonNode.Parse(File.ReadAllText(Directory.GetFiles(_cache, "*.state.json").Single()))!;
        Assert.Equal(2, state["Sequence"]!.GetValue<long>());

        Serve(null);
        Assert.Equal(TestMachine.StubManifestUri, (await LoadAsync(TestMachine.StubManifestUri)).Source.ManifestUri);
    }

    [Fact]
    public async Task WithNetworkFailingAndNoCacheTheBundledManifestIsReturned()
    {
        Serve(null);
        var manifest = await LoadAsync(ShippedUri);
        Assert.Equal(ShippedUri, manifest.Source.ManifestUri);
        Assert.Contains(manifest.LanguagePacks, p => p.LanguageTag == "cs-CZ");
    }

    [Fact]
    public async Task RefusedCandidatesFallBackAndAllRefusedIsAnError()
    {
        // A placeholder and another source's manifest are skipped for the bundled one.
        Serve(File.ReadAllBytes(Path.Combine(TestMachine.Root, "tests", "data", "placeholder.signed.json")));
        Assert.False((await LoadAsync(ShippedUri)).IsPlaceholder);
        Serve(StubSigned);
        Assert.Contains("cdn.winflow.example", (await LoadAsync(ShippedUri)).Files[0].Uri);

        // For the stand-in's URI nothing else is left, so each refusal ends in the error.
        var tampered = (byte[])StubSigned.Clone();
        tampered[Array.IndexOf(tampered, (byte)'"', 60) + 8] ^= 1;
        foreach (var bytes in new[] { tampered, BundledSigned })
        {
            Serve(bytes);
            var error = await Assert.ThrowsAsync<InvalidDataException>(() => LoadAsync(TestMachine.StubManifestUri));
            Assert.Contains("unavailable or expired", error.Message);
        }

        Serve(StubSigned);
        SaveState(TestMachine.StubManifestUri, 3, new string('a', 64));
        await Assert.ThrowsAsync<InvalidDataException>(() => LoadAsync(TestMachine.StubManifestUri));
        SaveState(TestMachine.StubManifestUri, 2, new string('a', 64));
        await Assert.ThrowsAsync<InvalidDataException>(() => LoadAsync(TestMachine.StubManifestUri));
    }

    [Fact]
    public async Task CorruptStateFailsBeforeAnyCandidateAndPreviewWithoutUriComesBackUnchanged()
    {
        SaveState(ShippedUri, 4, "not-a-hash");
        await Assert.ThrowsAsync<InvalidDataException>(() => LoadAsync(ShippedUri));
        Assert.Empty(_handler.Requested);

        var service = new WindowsImageManifestTrustService(new HttpClient(_handler), _cache);
        var local = new WindowsImageManifest();
        Assert.Same(local, await service.LoadTrustedForStagingAsync(local));
        var remote = new WindowsImageManifest { Source = new() { Type = WinOptimizer.Core.Enums.WindowsImageSourceType.VpsCdn } };
        await Assert.ThrowsAsync<InvalidDataException>(() => service.LoadTrustedForStagingAsync(remote));
    }
}
