using System.Net;
using System.Security.Cryptography;
using WinOptimizer.Services.Reinstall;
using Xunit;

namespace WinFlow.Tests;

public class DownloaderTests : IDisposable
{
    private static readonly byte[] Body = CdnHandler.Content("pack.cab", 4096);
    private static readonly string Sha = Convert.ToHexStringLower(SHA256.HashData(Body));
    private readonly string _folder = Directory.CreateTempSubdirectory("winflow-dl").FullName;
    private readonly CdnHandler _handler = new();
    private string Target => Path.Combine(_folder, "pack.cab");

    public void Dispose() => Directory.Delete(_folder, true);

    private Task<long> DownloadAsync(string url = "https://cdn.test/pack.cab", string? sha = null, long max = 4096) =>
        VerifiedPackageDownloader.DownloadAsync(new HttpClient(_handler), url, Target, sha ?? Sha, 1, max, TimeSpan.FromSeconds(30), default);

    private void Serve(byte[] body, HttpStatusCode status = HttpStatusCode.OK, string? finalUrl = null, long? declared = null) =>
        _handler.Override = request =>
        {
            var content = new ByteArrayContent(body);
            content.Headers.ContentLength = declared ?? body.Length;
            if (finalUrl is not null)
                request.RequestUri = new Uri(finalUrl);
            return new HttpResponseMessage(status) { Content = content, RequestMessage = request };
        };

    [Fact]
    public async Task GoodFileLandsWhole()
    {
        Serve(Body);
        Assert.Equal(4096, await DownloadAsync());
        Assert.Equal(Body, File.ReadAllBytes(Target));
    }

    [Fact]
    public async Task EachFaultIsRefusedWithoutTouchingTheTarget()
    {
        Serve(Body);
        await Assert.ThrowsAsync<InvalidDataException>(() => DownloadAsync(sha: new string('0', 64)));
        await Assert.ThrowsAsync<InvalidDataException>(() => DownloadAsync(max: 4000));
        Serve(Body, declared: 8192);
        await Assert.ThrowsAnyAsync<Exception>(() => DownloadAsync(max: 10000));
        Serve(Body);
        await Assert.ThrowsAsync<ArgumentException>(() => DownloadAsync("http://cdn.test/pack.cab"));
        await Assert.ThrowsAsync<ArgumentException>(() => DownloadAsync("https://user:secret@cdn.test/pack.cab"));
        Serve(Body, finalUrl: "https://elsewhere.test/pack.cab");
        await Assert.ThrowsAsync<HttpRequestException>(() => DownloadAsync());
        Serve(Body, HttpStatusCode.PartialContent);
        await Assert.ThrowsAsync<HttpRequestException>(() => DownloadAsync());
        Assert.Empty(Directory.GetFiles(_folder));
    }
}
