/*
 * Loads launcher.json from the launcher's folder into a LauncherConfig. The built-in defaults are
 * used when the file is missing, unreadable or invalid, or when it holds the JSON literal null.
 */
using System.Text.Json;

namespace MinoFen;

public static class ConfigService
{
    /// <summary>
    /// Property names match regardless of case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true, WriteIndented = true };

    public static LauncherConfig Load()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "launcher.json");
        try
        {
            if (File.Exists(path))
            {
                return JsonSerializer.Deserialize<LauncherConfig>(File.ReadAllText(path), JsonOptions) ?? new LauncherConfig();
            }
        }
        catch
        {
            // Keep defaults if config is damaged.
        }

        return new LauncherConfig();
    }
}
