/*
 * Downloads a package over HTTPS into a uniquely named temporary file beside the destination, then
 * moves it over the destination only once the size limits and the SHA-256 digest both match. All
 * arguments are checked before any request is sent. One linked token stops the header wait and the
 * whole body stream when the caller cancels or the timeout passes. The finally block removes a
 * temporary file that this call created and did not move.
 */
using System.IO;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace WinOptimizer.Services.Reinstall;

internal static class VerifiedPackageDownloader
{
    internal static async Task<long> DownloadAsync(
        HttpClient client,
        string url,
        string destination,
        string expectedSha256,
        long minimumBytes,
        long maximumBytes,
        TimeSpan timeout,
        CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(client);
        // Rejects non-HTTPS URLs and URLs carrying user info before anything is sent.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var parsedUrl)
            || parsedUrl.Scheme != Uri.UriSchemeHttps
            || !string.IsNullOrEmpty(parsedUrl.UserInfo))
        {
            throw new ArgumentException("The package URL must use HTTPS without credentials.", nameof(url));
        }
        if (expectedSha256 is null || expectedSha256.Length != 64
            || !expectedSha256.All(Uri.IsHexDigit))
        {
            throw new ArgumentException("A 64-digit SHA-256 digest is required.", nameof(expectedSha256));
        }
        if (minimumBytes < 0 || maximumBytes <= 0 || minimumBytes > maximumBytes)
            throw new ArgumentOutOfRangeException(nameof(maximumBytes), "The package size bounds are invalid.");
        // Rejects zero or negative timeouts, and durations too large for CancelAfter.
        if (timeout <= TimeSpan.Zero || timeout.TotalMilliseconds > uint.MaxValue - 1)
            throw new ArgumentOutOfRangeException(nameof(timeout));

        string target = Path.GetFullPath(destination);
        // The GUID keeps concurrent downloads to the same target from colliding under CreateNew.
        // The file stays in the target's directory.
        string temporary = target + "." + Guid.NewGuid().ToString("N") + ".download";
        byte[] expected = Convert.FromHexString(expectedSha256);
        using var timeoutStop = CancellationTokenSource.CreateLinkedTokenSource(ct);
        timeoutStop.CancelAfter(timeout);
        CancellationToken timeoutCt = timeoutStop.Token;
        // The finally block deletes only when this is set, so a pre-existing file that CreateNew
        // refused is left alone.
        bool created = false;
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, parsedUrl);
            using var response = await client.SendAsync(request,
                HttpCompletionOption.ResponseHeadersRead, timeoutCt).ConfigureAwait(false);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
                throw new HttpRequestException(
                    "The package server must return HTTP 200.", null, response.StatusCode);
            // HttpClient updates the request's RequestUri when it follows redirects. Comparing the
            // host and port with the original means a redirect to another host, another port or
            // plain HTTP fails.
            Uri? finalUrl = response.RequestMessage?.RequestUri;
            if (finalUrl is null || !finalUrl.IsAbsoluteUri
                || finalUrl.Scheme != Uri.UriSchemeHttps
                || !string.IsNullOrEmpty(finalUrl.UserInfo)
                || !string.Equals(finalUrl.IdnHost, parsedUrl.IdnHost,
                    StringComparison.OrdinalIgnoreCase)
                || finalUrl.Port != parsedUrl.Port)
            {
                throw new HttpRequestException(
                    "The package response must stay on the requested HTTPS authority.");
            }

            // Content-Length may be absent. In that case only the streamed byte count is checked
            // against the limits.
            long? declared = response.Content.Headers.ContentLength;
            if (declared is not null
                && (declared.Value < minimumBytes || declared.Value > maximumBytes))
            {
                throw new InvalidDataException("The declared package size is outside the allowed bounds.");
            }

            long written = 0;
            using var actual = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            await using (Stream input = await response.Content.ReadAsStreamAsync(timeoutCt)
                .ConfigureAwait(false))
            {
                await using (var output = new FileStream(temporary, FileMode.CreateNew,
                    FileAccess.Write, FileShare.None, 80 * 1024, FileOptions.Asynchronous | FileOptions.SequentialScan))
                {
                    created = true;
                    byte[] buffer = new byte[80 * 1024];
                    int read;
                    while ((read = await input.ReadAsync(buffer.AsMemory(), timeoutCt)
                        .ConfigureAwait(false)) > 0)
                    {
                        // The check is written as a subtraction so it cannot overflow. With
                        // maximumBytes 100, written 90 and read 20, 90 > 80 throws before the
                        // chunk is written.
                        if (written > maximumBytes - read)
                            throw new InvalidDataException("The streamed package exceeds the allowed size.");
                        actual.AppendData(buffer, 0, read);
                        await output.WriteAsync(buffer.AsMemory(0, read), timeoutCt).ConfigureAwait(false);
                        written += read;
                    }
                    // A short body or a body that differs from the declared length fails, e.g.
                    // declared 500 but 499 streamed.
                    if (written < minimumBytes || (declared is not null && written != declared.Value))
                        throw new InvalidDataException("The streamed package has an invalid size.");
                    // Comparing in fixed time checks every digest byte. The expected digest was
                    // parsed case-insensitively from hex.
                    if (!CryptographicOperations.FixedTimeEquals(actual.GetHashAndReset(), expected))
                        throw new InvalidDataException("The downloaded package failed SHA-256 verification.");
                    await output.FlushAsync(timeoutCt).ConfigureAwait(false);
                }
            }

            // Catches a timeout that fires after the last awaited call, so no late move happens.
            timeoutCt.ThrowIfCancellationRequested();
            File.Move(temporary, target, overwrite: true);
            return written;
        }
        finally
        {
            // After a successful move the temporary path no longer exists, so nothing is deleted.
            if (created && File.Exists(temporary)) File.Delete(temporary);
        }
    }
}
