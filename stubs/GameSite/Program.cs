// Stand-in for the game's website and update server, for running the launcher here: it serves the
// launcher API from site.json, and the update manifest and files computed from a client folder.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var sitePath = Path.Combine(builder.Environment.ContentRootPath, "site.json");
var clientFolder = Path.GetFullPath(builder.Configuration["ClientFolder"] ?? Path.Combine(builder.Environment.ContentRootPath, "client"));

JsonNode ReadSite() => JsonNode.Parse(File.ReadAllText(sitePath))!;

app.MapGet("/launcher-api.php", () => Results.Text(ReadSite()["api"]!.ToJsonString(), "application/json"));

app.MapGet("/updates/manifest.json", () =>
{
    var site = ReadSite();
    var localNames = site["localFiles"]!.AsArray().Select(n => (string)n!).ToHashSet(StringComparer.OrdinalIgnoreCase);
    var entries = Directory.EnumerateFiles(clientFolder, "*", SearchOption.AllDirectories)
        .Select(f => new { path = Path.GetRelativePath(clientFolder, f).Replace('\\', '/'), size = new FileInfo(f).Length, sha256 = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(f))) })
        .OrderBy(e => e.path, StringComparer.Ordinal)
        .ToList();
    var files = entries.Where(e => !localNames.Contains(e.path)).ToList();
    var localFiles = entries.Where(e => localNames.Contains(e.path)).ToList();
    var listed = string.Join("\n", entries.Select(e => $"{localNames.Contains(e.path)} {e.path} {e.size} {e.sha256}"));
    var version = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(listed)))[..16];
    return Results.Json(new { version, files, localFiles, delete = site["delete"] });
});

app.MapGet("/updates/files/{**path}", (string path) =>
{
    var file = Path.Combine(clientFolder, path);
    return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
});

app.Run();
