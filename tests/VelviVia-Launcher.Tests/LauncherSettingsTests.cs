/*
 * Tests the launcher's settings loader and client locator through two files beside the test
 * binary: launcher.json for settings and client-path.txt for the saved client folder.
 * MainFormTests writes the same two files, so parallel test runs are turned off for the whole
 * assembly. Dispose removes both files and this test's own temp folder, so each test starts with
 * none of them.
 */
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MinoFen.Tests;

public sealed class LauncherSettingsTests : IDisposable
{
    private static readonly string ConfigPath = Path.Combine(AppContext.BaseDirectory, "launcher.json");
    private static readonly string SavedRootPath = Path.Combine(AppContext.BaseDirectory, "client-path.txt");
    private readonly string root = Path.Combine(Path.GetTempPath(), "velvivia-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        File.Delete(ConfigPath);
        File.Delete(SavedRootPath);
        // Some tests never create the folder, and Directory.Delete throws for a missing one, while
        // File.Delete does not throw for a missing file.
        if (Directory.Exists(root)) Directory.Delete(root, true);
    }

    [Fact]
    public void ConfigService_ReadsLauncherJsonBesideTheExeWithAnyCaseNames()
    {
        // Key names in upper and lower case must still bind, and manifestUrl is left out on
        // purpose.
        File.WriteAllText(ConfigPath, "{\"LAUNCHERVERSION\": \"2.0.1\", \"apiurl\": \"http://127.0.0.1:1/api\"}");

        var cfg = ConfigService.Load();

        Assert.Equal("2.0.1", cfg.LauncherVersion);
        Assert.Equal("http://127.0.0.1:1/api", cfg.ApiUrl);
        // A key missing from the file keeps the value a new LauncherConfig has.
        Assert.Equal(new LauncherConfig().ManifestUrl, cfg.ManifestUrl);
    }

    [Fact]
    public void ConfigService_GivesDefaultsForADamagedFile()
    {
        // Truncated JSON must not throw; the loader falls back to the default version "1.0.0".
        File.WriteAllText(ConfigPath, "{\"launcherVersion\": ");

        Assert.Equal("1.0.0", ConfigService.Load().LauncherVersion);
    }

    [Fact]
    public void ClientLocator_FindExecutableTakesTheFirstCandidateThatExists()
    {
        var cfg = new LauncherConfig { ClientExecutableCandidates = new() { "bin/client.exe", "client.exe" } };
        Directory.CreateDirectory(root);
        // Neither candidate exists yet, so the result is null.
        Assert.Null(ClientLocator.FindExecutable(root, cfg));

        File.WriteAllText(Path.Combine(root, "client.exe"), "");
        Assert.Equal(Path.Combine(root, "client.exe"), ClientLocator.FindExecutable(root, cfg));

        Directory.CreateDirectory(Path.Combine(root, "bin"));
        File.WriteAllText(Path.Combine(root, "bin", "client.exe"), "");
        // With both present, list order decides, so bin/client.exe wins over client.exe.
        Assert.Equal(Path.Combine(root, "bin", "client.exe"), ClientLocator.FindExecutable(root, cfg));
    }

    [Fact]
    public void ClientLocator_FindsTheSavedClientFolder()
    {
        var cfg = new LauncherConfig();
        Directory.CreateDirectory(Path.Combine(root, "bin"));
        File.WriteAllText(Path.Combine(root, "bin", "client.exe"), "");

        ClientLocator.SaveRoot(root);

        // This relies on the default candidate list accepting bin/client.exe, and the saved folder
        // comes back as a full path.
        Assert.Equal(Path.GetFullPath(root), ClientLocator.FindClientRoot(cfg));
    }
}
