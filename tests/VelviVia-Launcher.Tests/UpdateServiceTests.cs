/*
 * Exercises UpdateService against a TestServer serving a JSON manifest at /manifest.json and file
 * bodies under /files/. Entry both registers a file's bytes on the server and returns its manifest
 * entry with size and SHA-256, so the manifest matches what is served unless a test overrides a
 * route. Each test uses its own temp client folder. The tests cover downloading only files that
 * differ, skipping a version already installed, keeping local files, deleting listed paths, and
 * rejecting a failed manifest, a bad hash and a path that escapes the folder.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MinoFen.Tests;

public sealed class UpdateServiceTests : IDisposable
{
    private readonly TestServer server = new();
    private readonly string root = Path.Combine(Path.GetTempPath(), "velvivia-" + Guid.NewGuid().ToString("N"));

    public UpdateServiceTests() => Directory.CreateDirectory(root);

    public void Dispose()
    {
        server.Dispose();
        Directory.Delete(root, true);
    }

    [Fact]
    public async Task UpdateAsync_DownloadsMissingAndChangedFilesOnlyThenSkipsTheSameVersion()
    {
        Write("data/changed.dat", "old!");
        Write("data/same.dat", "same");
        Manifest(new[] { Entry("bin/client.exe", "exe"), Entry("data/changed.dat", "new!"), Entry("data/same.dat", "same") });

        var result = await Update();

        // Two files count as updated: the missing client.exe and the changed changed.dat; same.dat
        // matches its hash and is never requested.
        Assert.Equal(2, result.UpdatedFiles);
        Assert.Equal("exe", Read("bin/client.exe"));
        Assert.Equal("new!", Read("data/changed.dat"));
        Assert.DoesNotContain("/files/data/same.dat", server.Requested);
        // A successful update records the manifest version in .synergy-version.
        Assert.Equal("v1", Read(".synergy-version"));

        File.Delete(Path.Combine(root, "bin", "client.exe"));
        // The recorded version equals the manifest's "v1", so the second run downloads nothing and
        // the deleted exe stays missing.
        Assert.Equal(0, (await Update()).UpdatedFiles);
        Assert.False(File.Exists(Path.Combine(root, "bin", "client.exe")));
    }

    [Fact]
    public async Task UpdateAsync_KeepsLocalFilesAndDeletesTheRestWithTheirEmptyFolders()
    {
        Write("config.ini", "mine");
        Write("old/maps/map.dat", "x");
        // config.ini is both a local file and on the delete list, and it must keep its own
        // content, neither overwritten nor deleted. new.ini is a local file that is absent, so it
        // is downloaded.
        Manifest(new object[0], new[] { Entry("config.ini", "server"), Entry("new.ini", "fresh") }, new[] { "old/maps/map.dat", "config.ini" });

        await Update();

        Assert.Equal("mine", Read("config.ini"));
        Assert.Equal("fresh", Read("new.ini"));
        // Deleting old/maps/map.dat also removes the folders it leaves empty, up to old itself.
        Assert.False(Directory.Exists(Path.Combine(root, "old")));
    }

    [Fact]
    public async Task UpdateAsync_ThrowsWithTheStatusWhenTheManifestFails()
    {
        // No manifest route exists, so the 404 must surface as an HttpRequestException naming the
        // status.
        var error = await Assert.ThrowsAsync<HttpRequestException>(Update);
        Assert.Contains("HTTP 404", error.Message);
    }

    [Fact]
    public async Task UpdateAsync_RejectsAFileThatFailsItsCheckAndLeavesNoTempFile()
    {
        Manifest(new[] { Entry("data/items.dat", "good") });
        server.Serve("/files/data/items.dat", "evil");

        var error = await Assert.ThrowsAsync<InvalidOperationException>(Update);

        Assert.StartsWith("Verification failed", error.Message);
        // Served bytes differ from the listed hash; no file may remain in the client folder,
        // partial or temporary ones included.
        Assert.Empty(Directory.GetFiles(root, "*", SearchOption.AllDirectories));
    }

    [Fact]
    public async Task UpdateAsync_RejectsAPathThatLeavesTheClientFolder()
    {
        Manifest(new[] { new { path = "../outside.dat", size = 1, sha256 = "" } });

        var error = await Assert.ThrowsAsync<InvalidOperationException>(Update);

        // A relative path climbing out of the client folder must be refused with this exact
        // message.
        Assert.Equal("Unsafe update path.", error.Message);
    }

    private Task<UpdateResult> Update()
    {
        var cfg = new LauncherConfig { ManifestUrl = server.Url + "manifest.json", FilesBaseUrl = server.Url + "files/" };
        return new UpdateService(cfg).UpdateAsync(root, null, CancellationToken.None);
    }

    private object Entry(string path, string content)
    {
        var bytes = Encoding.UTF8.GetBytes(content);
        server.Routes["/files/" + path] = bytes;
        using var sha = SHA256.Create();
        // The hash is lowercase hex without dashes, the form the manifest entries use.
        return new { path, size = bytes.Length, sha256 = BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant() };
    }

    private void Manifest(object[] files, object[]? localFiles = null, string[]? delete = null)
    {
        // Missing lists default to empty arrays, so the manifest always carries all four keys.
        server.Serve("/manifest.json", JsonSerializer.Serialize(new { version = "v1", files, localFiles = localFiles ?? new object[0], delete = delete ?? new string[0] }));
    }

    private void Write(string path, string content)
    {
        var full = Path.Combine(root, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full)!);
        File.WriteAllText(full, content);
    }

    private string Read(string path) => File.ReadAllText(Path.Combine(root, path));
}
