/*
 * Checks how SiteApiService maps the site's JSON into launcher data, served from a TestServer
 * route at /api.
 */
namespace MinoFen.Tests;

public sealed class SiteApiServiceTests : IDisposable
{
    private readonly TestServer server = new();

    public void Dispose() => server.Dispose();

    [Fact]
    public async Task GetAsync_MapsTheSiteJson()
    {
        server.Serve("/api", "{\"server\":{\"online\":true,\"players\":7,\"playersMax\":100}," +
            "\"news\":[{\"date\":\"2026-11-20\",\"title\":\"Patch\",\"summary\":\"\",\"body\":\"Fixes\"}]," +
            "\"event\":{\"enabled\":true,\"title\":\"Rush\",\"start\":\"2026-12-01\"}," +
            "\"boosted\":{\"creature\":{\"enabled\":true,\"name\":\"Dragon\",\"lookType\":34},\"boss\":{\"enabled\":true,\"name\":\"Orshabaal\"}}}");

        var data = await new SiteApiService(server.Url + "api").GetAsync(CancellationToken.None);

        Assert.NotNull(data);
        Assert.True(data!.Online);
        // playersMax must reach PlayersMax.
        Assert.Equal(100, data.PlayersMax);
        var news = Assert.Single(data.News);
        Assert.Equal("Patch", news.Title);
        // The summary is empty, so the body text is used as the summary.
        Assert.Equal("Fixes", news.Summary);
        Assert.Equal("2026-12-01", data.Event.Start);
        Assert.Equal("Dragon", data.Boosted.Creature.Name);
        // lookType 34 becomes an image URL ending "?id=34"; the boss has no lookType, so its image
        // is an empty string.
        Assert.EndsWith("?id=34", data.Boosted.Creature.Image);
        Assert.Equal("", data.Boosted.Boss.Image);
    }

    [Fact]
    public async Task GetAsync_GivesNullForAnErrorStatus()
    {
        // No /api route is served, so the 404 response must give null rather than an exception.
        Assert.Null(await new SiteApiService(server.Url + "api").GetAsync(CancellationToken.None));
    }
}
