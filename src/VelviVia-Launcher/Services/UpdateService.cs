/*
 * Brings a client folder in line with a remote JSON manifest. UpdateAsync fetches the manifest and
 * stops early if the version marker file in the root already matches. Otherwise it collects
 * managed files whose size or SHA-256 differ and local files that are missing, then downloads each
 * one to a temp file, verifies it and moves it into place. After that it removes the listed
 * deletions and finally writes the new version. Every manifest path is normalised and checked for
 * '..' and rooted forms before it touches the disk, and the marker is written last, so an
 * interrupted run is repeated in full next time.
 */
using System.Net.Http.Headers;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

namespace MinoFen;

public sealed class UpdateService
{
    private readonly LauncherConfig cfg;
    /// <summary>
    /// The ten-minute timeout covers whole-file downloads, and no-cache asks caches between here
    /// and the server for a fresh copy.
    /// </summary>
    private readonly HttpClient http = CreateHttpClient(TimeSpan.FromMinutes(10));
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

    public UpdateService(LauncherConfig cfg)
    {
        this.cfg = cfg;
    }

    private static HttpClient CreateHttpClient(TimeSpan timeout)
    {
        var httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
        httpClient.Timeout = timeout;
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("MinoFen/1.0");
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        httpClient.DefaultRequestHeaders.CacheControl = new CacheControlHeaderValue { NoCache = true };
        return httpClient;
    }

    /// <summary>
    /// Throws on an HTTP failure, a bad manifest, an unsafe path, a failed verification or
    /// cancellation. In all of these cases the version marker is left unchanged.
    /// </summary>
    public async Task<UpdateResult> UpdateAsync(string root, IProgress<UpdateProgress>? progress, CancellationToken token)
    {
        using var response = await http.GetAsync(cfg.ManifestUrl, token);
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"Manifest HTTP {(int)response.StatusCode} ({response.ReasonPhrase}). URL: {cfg.ManifestUrl}");
        var json = await response.Content.ReadAsStringAsync(token);
        var manifest = JsonSerializer.Deserialize<UpdateManifestDocument>(json, JsonOptions) ?? throw new InvalidOperationException("Invalid update manifest.");

        var versionFile = Path.Combine(root, ".synergy-version");
        var localVersion = File.Exists(versionFile) ? (await File.ReadAllTextAsync(versionFile, token)).Trim() : "";
        // The comparison ignores case, and an empty or missing marker never matches, so a fresh
        // install checks every file.
        if (!string.IsNullOrWhiteSpace(localVersion) && string.Equals(localVersion, manifest.Version, StringComparison.OrdinalIgnoreCase))
        {
            progress?.Report(new UpdateProgress(0, 0, "", "Already up to date"));
            return new UpdateResult(manifest.Version, 0, 0);
        }

        var filesToDownload = new List<UpdateManifestFile>();
        foreach (var file in manifest.Files)
        {
            token.ThrowIfCancellationRequested();
            if (await NeedsManagedUpdateAsync(root, file, token)) filesToDownload.Add(file);
        }

        // LocalFiles are fetched only when missing, so local changes to them survive updates.
        foreach (var file in manifest.LocalFiles)
        {
            token.ThrowIfCancellationRequested();
            var local = GetSafeLocalPath(root, file.Path);
            if (!File.Exists(local))
                filesToDownload.Add(file);
        }

        var total = filesToDownload.Count;
        for (var i = 0; i < total; i++)
        {
            var file = filesToDownload[i];
            // Current is the zero-based index of the file being fetched. With 3 files the reports
            // go 0/3, 1/3, 2/3 and then 3/3 "Complete".
            progress?.Report(new UpdateProgress(i, total, file.Path, "Downloading"));
            await DownloadAndVerifyAsync(file, root, token);
        }

        foreach (var path in manifest.Delete.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // A path listed in LocalFiles is never deleted, even if it also appears in Delete.
            if (IsLocalPath(manifest, path)) continue;
            var local = GetSafeLocalPath(root, path);
            if (File.Exists(local)) File.Delete(local);
            // Runs even when the file was already gone, removing parent directories that are left
            // empty.
            DeleteEmptyParents(root, Path.GetDirectoryName(local));
        }

        // Written only after every download and deletion has succeeded.
        await File.WriteAllTextAsync(versionFile, manifest.Version, token);
        progress?.Report(new UpdateProgress(total, total, "", "Complete"));
        // DeletedFiles is the length of the Delete list, counting duplicates, protected paths and
        // files that did not exist.
        return new UpdateResult(manifest.Version, total, manifest.Delete.Count);
    }

    private static async Task<bool> NeedsManagedUpdateAsync(string root, UpdateManifestFile file, CancellationToken token)
    {
        var local = GetSafeLocalPath(root, file.Path);
        if (!File.Exists(local)) return true;
        var fi = new FileInfo(local);
        // The size check comes first, so files whose size already differs are not hashed.
        if (fi.Length != file.Size) return true;
        return !string.Equals(await Sha256Async(local, token), file.Sha256, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsLocalPath(UpdateManifestDocument manifest, string path)
    {
        // Both sides are normalised, so "a\b.txt" and "/a/b.txt" match.
        return manifest.LocalFiles.Any(x => string.Equals(Normalize(x.Path), Normalize(path), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Turns backslashes into slashes and strips leading slashes. For example, "\data\x.dat"
    /// becomes "data/x.dat".
    /// </summary>
    private static string Normalize(string path) => path.Replace('\\', '/').TrimStart('/');

    private static string GetSafeLocalPath(string root, string relative)
    {
        relative = Normalize(relative);
        // Rejects any path that contains ".." anywhere, even inside a name such as "a..b", and any
        // path that is still rooted after trimming, such as "C:/x".
        if (relative.Contains("..", StringComparison.Ordinal) || Path.IsPathRooted(relative)) throw new InvalidOperationException("Unsafe update path.");
        return Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
    }

    private async Task DownloadAndVerifyAsync(UpdateManifestFile file, string root, CancellationToken token)
    {
        var relative = Normalize(file.Path);
        // The same check as GetSafeLocalPath, repeated because the destination is built here
        // directly.
        if (relative.Contains("..", StringComparison.Ordinal) || Path.IsPathRooted(relative)) throw new InvalidOperationException("Unsafe update path.");
        var destination = Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
        Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
        // The download goes to a temp file beside the target, so the existing file stays untouched
        // until verification passes.
        var temp = destination + ".synergytmp";
        // Each path segment is URL-escaped and joined under the base URL. For example, "data/my
        // file.dat" becomes the base plus "/data/my%20file.dat".
        var url = cfg.FilesBaseUrl.TrimEnd('/') + "/" + string.Join('/', relative.Split('/').Select(Uri.EscapeDataString));

        // ResponseHeadersRead streams the body to disk instead of holding whole files in memory.
        using (var response = await http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
        {
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"File HTTP {(int)response.StatusCode} ({response.ReasonPhrase}). URL: {url}");
            using (var input = await response.Content.ReadAsStreamAsync(token))
            using (var output = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None, 1024 * 64, useAsync: true))
                await input.CopyToAsync(output, token);
        }

        var hash = await Sha256Async(temp, token);
        var fi = new FileInfo(temp);
        // Both the hash and the size must match. On a mismatch the temp file is deleted before
        // throwing.
        if (!string.Equals(hash, file.Sha256, StringComparison.OrdinalIgnoreCase) || fi.Length != file.Size)
        {
            File.Delete(temp);
            throw new InvalidOperationException("Verification failed: " + file.Path);
        }

        // overwrite: true replaces the old file in a single move.
        File.Move(temp, destination, overwrite: true);
    }

    private static async Task<string> Sha256Async(string path, CancellationToken token)
    {
        using var stream = File.OpenRead(path);
        var hash = await SHA256.HashDataAsync(stream, token);
        // Returns lowercase hex; callers compare it with manifest hashes ignoring case.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static void DeleteEmptyParents(string root, string? dir)
    {
        // Walks upward from dir, removing empty directories. It stops at root, at a missing
        // directory, or at the first directory that is not empty.
        while (!string.IsNullOrEmpty(dir) && dir.StartsWith(root, StringComparison.OrdinalIgnoreCase) && !string.Equals(dir, root, StringComparison.OrdinalIgnoreCase))
        {
            if (!Directory.Exists(dir) || Directory.EnumerateFileSystemEntries(dir).Any()) break;
            Directory.Delete(dir);
            dir = Path.GetDirectoryName(dir);
        }
    }
}

/// <summary>
/// Manifest shape read by UpdateAsync: Files are hash-checked on each run, LocalFiles are only
/// created when absent, and Delete lists relative paths to remove.
/// </summary>
internal sealed class UpdateManifestDocument
{
    public string Version { get; set; } = "";
    public string GeneratedAt { get; set; } = "";
    public List<UpdateManifestFile> Files { get; set; } = new();
    public List<UpdateManifestFile> LocalFiles { get; set; } = new();
    public List<string> Delete { get; set; } = new();
}

internal sealed class UpdateManifestFile
{
    public string Path { get; set; } = "";
    public long Size { get; set; }
    public string Sha256 { get; set; } = "";
}

/// <summary>
/// Current and Total count files in the download list, File is the relative path being fetched, and
/// Status is display text.
/// </summary>
public readonly record struct UpdateProgress(int Current, int Total, string File, string Status);
public readonly record struct UpdateResult(string Version, int UpdatedFiles, int DeletedFiles);
