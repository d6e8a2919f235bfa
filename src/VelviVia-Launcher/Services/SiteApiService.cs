/*
 * Fetches the site's launcher API JSON and maps it onto the UI-facing SiteResponse model. The API
 * classes mirror the JSON with nullable strings, and GetAsync turns null strings into empty ones,
 * picks a news summary and builds boosted image URLs from look types. Any failure, such as a
 * non-success status, a timeout, cancellation or bad JSON, returns null instead of throwing, so
 * callers treat null as "status unavailable".
 */
using System.Net.Http.Headers;
using System.Net;
using System.Text.Json;

namespace MinoFen;

public sealed class SiteApiService
{
    /// <summary>
    /// Each service instance has its own client with an 8-second timeout. A timeout raises an
    /// exception, which GetAsync catches.
    /// </summary>
    private readonly HttpClient http = CreateHttpClient(TimeSpan.FromSeconds(8));
    private readonly string url;
    public SiteApiService(string url) { this.url = url; }

    private static HttpClient CreateHttpClient(TimeSpan timeout)
    {
        // Redirects are followed, and gzip or deflate responses are decompressed automatically.
        var httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate });
        httpClient.Timeout = timeout;
        httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("MinoFen/1.0");
        httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        return httpClient;
    }

    public async Task<SiteResponse?> GetAsync(CancellationToken token)
    {
        try
        {
            using var response = await http.GetAsync(url, token);
            if (!response.IsSuccessStatusCode) return null;
            var body = await response.Content.ReadAsStringAsync(token);
            // Sections missing from the JSON keep the API classes' initialised defaults, so the
            // Server, Event and Boosted reads below find objects. A section set explicitly to null
            // throws there, and the catch turns that into null.
            var api = JsonSerializer.Deserialize<LauncherApiResponse>(body, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            if (api == null) return null;

            return new SiteResponse
            {
                Online = api.Server.Online,
                Players = api.Server.Players,
                PlayersMax = api.Server.PlayersMax,
                News = api.News.Select(n => new SiteNews
                {
                    Date = n.Date ?? "",
                    Title = n.Title ?? "",
                    Summary = !string.IsNullOrWhiteSpace(n.Summary) ? n.Summary : (n.Body ?? "")
                }).ToList(),
                Event = new SiteEvent
                {
                    Enabled = api.Event.Enabled,
                    Title = api.Event.Title ?? "",
                    Type = api.Event.Type ?? "",
                    Start = api.Event.Start ?? "",
                    End = api.Event.End ?? "",
                    Description = api.Event.Description ?? ""
                },
                Boosted = new SiteBoosted
                {
                    Creature = MapBoostedEntry(api.Boosted.Creature),
                    Boss = MapBoostedEntry(api.Boosted.Boss)
                }
            };
        }
        catch { return null; }
    }

    /// <summary>
    /// The API's Image value is not copied; the image URL is built from LookType instead.
    /// </summary>
    private static SiteBoostedEntry MapBoostedEntry(LauncherApiBoostedEntry source)
    {
        return new SiteBoostedEntry
        {
            Enabled = source.Enabled,
            Name = source.Name ?? "",
            Image = BuildBoostedImageUrl(source.LookType),
            RaceId = source.RaceId ?? "",
            LookType = source.LookType
        };
    }

    private static string BuildBoostedImageUrl(int lookType)
    {
        // A look type of zero or less gives an empty string. For example, 130 gives the fixed
        // image endpoint with id=130 appended.
        if (lookType <= 0) return "";
        return "https://outfit-images.ots.me/latest/outfit.php?id=" + lookType;
    }
}

/// <summary>
/// Deserialisation targets that mirror the API JSON. Their initialised defaults cover sections the
/// server leaves out.
/// </summary>
public sealed class LauncherApiResponse
{
    public LauncherApiServer Server { get; set; } = new();
    public List<LauncherApiNews> News { get; set; } = new();
    public LauncherApiEvent Event { get; set; } = new();
    public LauncherApiBoosted Boosted { get; set; } = new();
}

public sealed class LauncherApiServer
{
    public bool Online { get; set; }
    public int Players { get; set; }
    public int PlayersMax { get; set; }
}

public sealed class LauncherApiNews
{
    public string? Date { get; set; }
    public string? Title { get; set; }
    public string? Body { get; set; }
    public string? Summary { get; set; }
}

public sealed class LauncherApiEvent
{
    public bool Enabled { get; set; }
    public string? Title { get; set; }
    public string? Type { get; set; }
    public string? Start { get; set; }
    public string? End { get; set; }
    public string? Description { get; set; }
}

public sealed class LauncherApiBoosted
{
    public LauncherApiBoostedEntry Creature { get; set; } = new();
    public LauncherApiBoostedEntry Boss { get; set; } = new();
}

public sealed class LauncherApiBoostedEntry
{
    public bool Enabled { get; set; }
    public string? Name { get; set; }
    public string? Image { get; set; }
    public string? RaceId { get; set; }
    public int LookType { get; set; }
}
