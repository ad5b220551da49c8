using System.Text.Json;

namespace WinOptimizer.Services.Analysis;

public sealed record DetectedAntivirus(string DisplayName, string InstanceGuid, string PathToSignedProductExe, int ProductState);

/// <summary>
/// Lists the antivirus products that Windows Security Center knows. Microsoft Defender is left out:
/// it is part of Windows and comes back with the clean install anyway.
/// </summary>
public static class AntivirusDetector
{
    private const string Query =
        "Get-CimInstance -Namespace root/SecurityCenter2 -ClassName AntiVirusProduct | " +
        "Select-Object displayName,instanceGuid,pathToSignedProductExe,productState | ConvertTo-Json -Compress";

    public static async Task<List<DetectedAntivirus>> DetectAsync(CancellationToken ct = default)
    {
        var (exitCode, output, error) = await ProcessRunner.PowerShellAsync(Query, ct).ConfigureAwait(false);
        if (exitCode != 0)
            throw new InvalidOperationException("Antivirus query failed: " + error.Trim());
        if (string.IsNullOrWhiteSpace(output))
            return [];

        using var document = JsonDocument.Parse(output);
        // ConvertTo-Json prints a single product as an object rather than a one-item array.
        var items = document.RootElement.ValueKind == JsonValueKind.Array
            ? document.RootElement.EnumerateArray().ToList()
            : [document.RootElement];
        return items
            .Select(item => new DetectedAntivirus(
                Text(item, "displayName"), Text(item, "instanceGuid"), Text(item, "pathToSignedProductExe"),
                item.TryGetProperty("productState", out var state) && state.TryGetInt32(out var value) ? value : 0))
            .Where(av => av.DisplayName.Length > 0 && !av.DisplayName.Contains("Defender", StringComparison.OrdinalIgnoreCase))
            .ToList();
    }

    private static string Text(JsonElement item, string name) =>
        item.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString()!.Trim() : "";
}
