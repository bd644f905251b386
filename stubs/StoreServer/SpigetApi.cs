// SpiGet part of the store stand-in: categories, resources with paging headers, search by name,
// and downloads made from each resource's own data.
namespace StoreServer;

public static partial class StoreServer
{
    record SpigetResource(int Id, string Name, string Tag, int Category, int Downloads, int VersionId, string Version, string Type, decimal Price = 0);

    static readonly (int Id, string Name)[] SpigetCategories =
    [
        (2, "Bungee - Proxy"),
        (4, "Spigot"),
        (14, "Chat"),
        (15, "Tools and Utilities"),
    ];

    static readonly SpigetResource[] SpigetResources =
    [
        new(1001, "ChatGuard", "Keeps chat clean", 14, 5200, 11, "1.4.0", ".jar"),
        new(1002, "ChatColors", "Colours in chat", 14, 800, 21, "2.0.1", ".jar", 4.99m),
        new(1003, "WorldTools", "Edit worlds in game", 15, 9100, 31, "7.2.0", ".jar"),
        new(1004, "BackupKit", "Scheduled world backups", 15, 3000, 41, "3.1.0", ".zip"),
        new(1005, "TeleportPlus", "Homes and warps", 4, 15000, 51, "5.0.0", ".jar"),
        new(1006, "ProxyLink", "Links proxy servers", 2, 450, 61, "0.9.2", ".jar"),
        new(1007, "ChatBridge", "Chat across servers", 14, 2600, 71, "1.1.3", ".jar"),
    ];

    /// <summary>
    /// Likes, rating and file size are derived from the download count, and the currency is fixed,
    /// whereas SpiGet reports each resource's actual values.
    /// </summary>
    static object SpigetJson(SpigetResource r) => new
    {
        id = r.Id,
        name = r.Name,
        tag = r.Tag,
        likes = r.Downloads / 100,
        downloads = r.Downloads,
        file = new { type = r.Type, size = 50 + r.Downloads % 200, sizeUnit = "KB" },
        author = new { id = r.Id % 7 },
        category = new { id = r.Category },
        version = new { id = r.VersionId, uuid = $"{r.Id:x8}-0000-4000-8000-{r.VersionId:x12}" },
        rating = new { count = r.Downloads / 250, average = 4.5 },
        premium = r.Price > 0,
        price = r.Price,
        currency = r.Price > 0 ? "EUR" : "",
        external = false,
        testedVersions = new[] { "1.20", "1.21" },
        links = new Dictionary<string, string>(),
    };

    static IResult SpigetPage(HttpResponse response, IEnumerable<SpigetResource> found, int page, int size)
    {
        var all = found.ToList();
        response.Headers["X-Total"] = all.Count.ToString();
        response.Headers["X-Page-Size"] = size.ToString();
        response.Headers["X-Page-Index"] = page.ToString();
        return Results.Json(all.Skip(page * size).Take(size).Select(SpigetJson));
    }

    static void MapSpiget(RouteGroupBuilder api)
    {
        api.MapGet("/categories", () => Results.Json(SpigetCategories.Select(c => new { id = c.Id, name = c.Name })));
        api.MapGet("/categories/{id:int}/resources", (HttpResponse response, int id, int page = 0, int size = 10) =>
            SpigetPage(response, SpigetResources.Where(r => r.Category == id), page, size));
        // Only -downloads changes the order, while SpiGet accepts any field with a + or - prefix.
        api.MapGet("/resources", (HttpResponse response, string sort = "", int page = 0, int size = 10) =>
            SpigetPage(response, sort == "-downloads" ? SpigetResources.OrderByDescending(r => r.Downloads) : SpigetResources, page, size));
        api.MapGet("/search/resources/{query}", (HttpResponse response, string query, int page = 0, int size = 10) =>
            SpigetPage(response, SpigetResources.Where(r => Has(r.Name, query)), page, size));
        api.MapGet("/resources/{id:int}", (int id) =>
            SpigetResources.FirstOrDefault(r => r.Id == id) is { } r ? Results.Json(SpigetJson(r)) : Results.NotFound());
        // Every resource is served here, including the paid 1002, whereas SpiGet cannot download
        // premium resources.
        api.MapGet("/resources/{id:int}/download", (int id) =>
        {
            if (SpigetResources.FirstOrDefault(r => r.Id == id) is not { } r)
            {
                return Results.NotFound();
            }
            var jar = Jar(r.Name, r.Version);
            return Results.Bytes(r.Type == ".zip" ? Zip(($"{r.Name}.jar", jar), ($"{r.Name}/config.yml", $"version: {r.Version}\n")) : jar);
        });
    }
}
