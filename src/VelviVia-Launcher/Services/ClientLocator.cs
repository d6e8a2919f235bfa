/*
 * Finds the game client's install folder and executable by checking candidate folders for any
 * configured executable path. A chosen folder can be saved to a text file beside the launcher, and
 * FindClientRoot checks that saved folder before the others.
 */
namespace MinoFen;

public static class ClientLocator
{
    public static string? FindClientRoot(LauncherConfig cfg)
    {
        var candidates = new List<string>();
        var savedPath = Path.Combine(AppContext.BaseDirectory, "client-path.txt");
        if (File.Exists(savedPath))
        {
            var saved = File.ReadAllText(savedPath).Trim();
            if (!string.IsNullOrWhiteSpace(saved)) candidates.Add(saved);
        }

        // The saved path is added first, so it wins over the launcher folder and its Client and
        // VelviVia subfolders. Distinct drops repeats, ignoring case.
        candidates.Add(AppContext.BaseDirectory);
        candidates.Add(Path.Combine(AppContext.BaseDirectory, "Client"));
        candidates.Add(Path.Combine(AppContext.BaseDirectory, "VelviVia"));

        foreach (var candidate in candidates.Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // GetFullPath makes the result absolute, so a relative saved path is resolved against
            // the current working directory.
            if (HasClient(candidate, cfg)) return Path.GetFullPath(candidate);
        }

        return null;
    }

    public static bool HasClient(string root, LauncherConfig cfg)
    {
        foreach (var rel in cfg.ClientExecutableCandidates)
        {
            if (File.Exists(Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar)))) return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the same search order as HasClient but returns the full path of the first executable
    /// found, or null if none exists.
    /// </summary>
    public static string? FindExecutable(string root, LauncherConfig cfg)
    {
        foreach (var rel in cfg.ClientExecutableCandidates)
        {
            var path = Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar));
            if (File.Exists(path)) return path;
        }

        return null;
    }

    public static void SaveRoot(string root)
    {
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "client-path.txt"), root);
    }
}
