/*
 * Plain data models: LauncherConfig holds the launcher's settings with built-in defaults, and the
 * other classes describe update manifests and the site status that the UI shows (server load,
 * news, an event, and a boosted creature and boss). Every list and nested object starts
 * initialised, so a new instance, or one only partly filled by JSON, has no null collections or
 * sub-objects.
 */
namespace MinoFen;

public sealed class LauncherConfig
{
    public string Website { get; set; } = "https://game-server.example/";
    public string Discord { get; set; } = "https://discord.gg/invite-code";
    public string ManifestUrl { get; set; } = "https://game-server.example/updates/manifest.json";
    public string FilesBaseUrl { get; set; } = "https://game-server.example/updates/files/";
    public string ApiUrl { get; set; } = "https://game-server.example/launcher-api.php";

    /// <summary>
    /// Relative paths with forward slashes, tried in list order. ClientLocator swaps the slashes
    /// for the platform separator, and the first file that exists wins.
    /// </summary>
    public List<string> ClientExecutableCandidates { get; set; } = new()
    {
        "bin/client.exe",
        "Client/bin/client.exe",
        "client.exe"
    };

    public string LauncherVersion { get; set; } = "1.0.0";
}

public sealed class UpdateManifest
{
    /// <summary>
    /// Compared case-insensitively with the local version marker to decide whether an update is
    /// needed.
    /// </summary>
    public string Version { get; set; } = "1.0.0";
    public string GeneratedAt { get; set; } = "";
    public List<ManifestFile> Files { get; set; } = new();
    public List<string> Delete { get; set; } = new();
}

public sealed class ManifestFile
{
    public string Path { get; set; } = "";
    public long Size { get; set; }
    public string Sha256 { get; set; } = "";
}

/// <summary>
/// Built by SiteApiService.GetAsync from the API response, with every string already turned from
/// null to empty.
/// </summary>
public sealed class SiteResponse
{
    public bool Online { get; set; }
    public int Players { get; set; }
    public int PlayersMax { get; set; }
    public List<SiteNews> News { get; set; } = new();
    public SiteEvent Event { get; set; } = new();
    public SiteBoosted Boosted { get; set; } = new();
}

public sealed class SiteEvent
{
    public bool Enabled { get; set; }
    public string Title { get; set; } = "";
    public string Type { get; set; } = "";
    public string Start { get; set; } = "";
    public string End { get; set; } = "";
    public string Description { get; set; } = "";
}

public sealed class SiteBoosted
{
    public SiteBoostedEntry Creature { get; set; } = new();
    public SiteBoostedEntry Boss { get; set; } = new();
}

public sealed class SiteBoostedEntry
{
    public bool Enabled { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Holds an image URL built from LookType, or an empty string when LookType is not positive.
    /// </summary>
    public string Image { get; set; } = "";
    public string RaceId { get; set; } = "";
    public int LookType { get; set; }
}

public sealed class SiteNews
{
    public string Date { get; set; } = "";
    public string Title { get; set; } = "";
    public string Summary { get; set; } = "";
}
