using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Avalonia;
using Avalonia.Headless;
using WinOptimizer;
using WinOptimizer.Services.Reinstall;
using WinOptimizer.ViewModels;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(WinFlow.Tests.TestAppBuilder))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WinFlow.Tests;

public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false })
        .WithInterFont();
}

/// <summary>
/// A temporary PC for the Windows host stand-in (stubs/windows first on PATH), a temporary data
/// folder, and an HTTPS handler that answers as the image CDN stand-in does.
/// </summary>
public sealed class TestMachine : IDisposable
{
    public static readonly string Root = FindRoot();
    public const string StubManifestUri = "https://127.0.0.1:8443/windows/manifest.json";
    public string Folder { get; } = Directory.CreateTempSubdirectory("winflow-test").FullName;
    public JsonObject Machine { get; }
    public CdnHandler Cdn { get; } = new();

    public TestMachine(Action<JsonObject>? edit = null)
    {
        Machine = JsonNode.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "windows", "machine.json")))!.AsObject();
        edit?.Invoke(Machine);
        Write();
        var windows = Path.Combine(Root, "stubs", "windows");
        var path = Environment.GetEnvironmentVariable("PATH") ?? "";
        if (!path.StartsWith(windows, StringComparison.Ordinal))
            Environment.SetEnvironmentVariable("PATH", windows + Path.PathSeparator + path);
    }

    /// <summary>Writes the description and drops the stand-in's state, so the next call starts from it.</summary>
    public void Write()
    {
        File.WriteAllText(Path.Combine(Folder, "machine.json"), Machine.ToJsonString());
        File.Delete(StatePath);
        Environment.SetEnvironmentVariable("WINFLOW_MACHINE", Path.Combine(Folder, "machine.json"));
        Environment.SetEnvironmentVariable("WINFLOW_MACHINE_STATE", StatePath);
    }

    public string StatePath => Path.Combine(Folder, "state.json");
    public JsonObject State => JsonNode.Parse(File.ReadAllText(StatePath))!.AsObject();

    public MainWindowViewModel CreateViewModel(bool download = true)
    {
        var settings = new AppSettings { LicenseServerUri = "https://licence.test/api/activate", ImageManifestUri = StubManifestUri };
        settings.CleanReinstallFeatureFlags.EnableWindowsImageDownload = download;
        var http = new HttpClient(Cdn);
        return new MainWindowViewModel(settings, http,
            new WindowsImageManifestTrustService(http, Path.Combine(Folder, "cache")), Path.Combine(Folder, "data"));
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("WINFLOW_MACHINE", null);
        Environment.SetEnvironmentVariable("WINFLOW_MACHINE_STATE", null);
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir is not null && !File.Exists(Path.Combine(dir.FullName, "WinOptimizer.sln")))
            dir = dir.Parent;
        return dir?.FullName ?? throw new InvalidOperationException("Repository root not found.");
    }
}

/// <summary>
/// Serves the CDN stand-in's signed manifest and the files it lists, made as stubs/cdn/server.py
/// makes them; other paths get 404, and the licence path refuses.
/// </summary>
public sealed class CdnHandler : HttpMessageHandler
{
    public List<string> Requested { get; } = [];
    public Func<HttpRequestMessage, HttpResponseMessage?>? Override { get; set; }

    public static byte[] Content(string relativePath, long size)
    {
        var bytes = new List<byte>();
        for (var counter = 0; bytes.Count < size; counter++)
            bytes.AddRange(SHA256.HashData(Encoding.UTF8.GetBytes($"{relativePath}:{counter}")));
        return bytes.Take((int)size).ToArray();
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Requested.Add(request.RequestUri!.AbsolutePath);
        var response = Override?.Invoke(request) ?? Answer(request.RequestUri!.AbsolutePath);
        response.RequestMessage ??= request;
        return Task.FromResult(response);
    }

    private static HttpResponseMessage Answer(string path)
    {
        var signedPath = Path.Combine(TestMachine.Root, "stubs", "cdn", "manifest.signed.json");
        if (path == "/windows/manifest.signed.json")
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(File.ReadAllBytes(signedPath)) };
        var manifest = JsonNode.Parse(Convert.FromBase64String(JsonNode.Parse(File.ReadAllText(signedPath))!["manifest"]!.GetValue<string>()))!;
        foreach (var item in manifest["files"]!.AsArray().Concat(manifest["languagePacks"]!.AsArray()))
        {
            var relative = item!["relativePath"]!.GetValue<string>();
            if (path == "/windows/" + relative)
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(Content(relative, item["sizeBytes"]!.GetValue<long>())) };
        }
        return new HttpResponseMessage(HttpStatusCode.NotFound);
    }
}
