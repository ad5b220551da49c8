using System.Diagnostics;

namespace WinOptimizer.Services;

/// <summary>
/// Runs a Windows tool (powershell, winget) by name through PATH and collects what it printed.
/// </summary>
internal static class ProcessRunner
{
    internal static async Task<(int ExitCode, string Output, string Error)> RunAsync(
        string fileName, IEnumerable<string> arguments, CancellationToken ct)
    {
        var info = new ProcessStartInfo(fileName)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
            StandardOutputEncoding = System.Text.Encoding.UTF8
        };
        foreach (var argument in arguments)
            info.ArgumentList.Add(argument);
        using var process = Process.Start(info)
            ?? throw new InvalidOperationException(fileName + " could not be started.");
        // Both streams are read at once so a full pipe on one side cannot stall the tool.
        var output = process.StandardOutput.ReadToEndAsync(ct);
        var error = process.StandardError.ReadToEndAsync(ct);
        await process.WaitForExitAsync(ct).ConfigureAwait(false);
        return (process.ExitCode, await output.ConfigureAwait(false), await error.ConfigureAwait(false));
    }

    internal static Task<(int ExitCode, string Output, string Error)> PowerShellAsync(string command, CancellationToken ct) =>
        RunAsync("powershell", ["-NoProfile", "-NonInteractive", "-Command", command], ct);
}
