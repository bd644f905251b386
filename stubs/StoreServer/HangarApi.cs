// Hangar part of the store stand-in: projects filtered by category, platform and query with offset
// and limit, their versions, and downloads made from each project's own data.
namespace StoreServer;

public static partial class StoreServer
{
    record HangarProject(int Id, string Name, string Owner, string Category, string Platform, int Downloads, string[] Versions)
    {
        public string Slug => Name;
    }

    static readonly HangarProject[] HangarProjects =
    [
        new(1, "AdminPanel", "Kestrel", "admin_tools", "PAPER", 18000, ["2.3.0", "2.2.1"]),
        new(2, "ServerGuard", "Kestrel", "admin_tools", "PAPER", 9500, ["1.0.4"]),
        new(3, "ChatBubbles", "Wren", "chat", "PAPER", 6400, ["0.7.0"]),
        new(4, "CoinShop", "Finch", "economy", "PAPER", 4100, ["3.2.0", "3.1.0"]),
        new(5, "LandClaim", "Heron", "protection", "PAPER", 12500, ["5.1.2"]),
        new(6, "ProxyMotd", "Wren", "misc", "VELOCITY", 2200, ["1.2.0"]),
    ];

    /// <summary>
    /// Stars, views and watchers are computed from the download count here, while Hangar reports
    /// counted figures.
    /// </summary>
    static object HangarJson(HangarProject p) => new
    {
        id = p.Id,
        name = p.Name,
        @namespace = new { owner = p.Owner, slug = p.Slug },
        category = p.Category,
        description = $"{p.Name} for {p.Platform} servers",
        avatarUrl = $"https://cdn.example.invalid/{p.Slug}.webp",
        stats = new { downloads = p.Downloads, stars = p.Downloads / 300, views = p.Downloads * 3, watchers = p.Downloads / 900 },
    };

    static object HangarPage<T>(IEnumerable<T> found, int offset, int limit)
    {
        var all = found.ToList();
        return new { pagination = new { limit, offset, count = all.Count }, result = all.Skip(offset).Take(limit) };
    }

    static void MapHangar(RouteGroupBuilder api)
    {
        // No sort parameter is read, so projects come in array order.
        api.MapGet("/projects", (string category, string platform, string query, int offset = 0, int limit = 25) =>
            Results.Json(HangarPage(HangarProjects
                .Where(p => (category == null || p.Category == category) && (platform == null || p.Platform == platform) && Has(p.Name, query))
                .Select(HangarJson), offset, limit)));
        api.MapGet("/projects/{slug}", (string slug) =>
            HangarProjects.FirstOrDefault(p => p.Slug == slug) is { } p ? Results.Json(HangarJson(p)) : Results.NotFound());
        api.MapGet("/projects/{slug}/versions", (HttpRequest request, string slug, string platform, int offset = 0, int limit = 25) =>
        {
            if (HangarProjects.FirstOrDefault(p => p.Slug == slug) is not { } p)
            {
                return Results.NotFound();
            }
            var versions = p.Versions.Where(_ => platform == null || platform == p.Platform).Select(v => new
            {
                name = v,
                channel = new { name = "Release" },
                downloads = new Dictionary<string, object>
                {
                    [p.Platform] = new
                    {
                        fileInfo = new { name = $"{p.Name}-{v}.jar", sizeBytes = Jar(p.Name, v).Length },
                        externalUrl = (string)null,
                        downloadUrl = $"{BaseUrl(request)}/hangar/api/v1/projects/{p.Slug}/versions/{v}/{p.Platform}/download",
                    },
                },
            });
            return Results.Json(HangarPage(versions, offset, limit));
        });
        api.MapGet("/projects/{slug}/versions/{name}/{platform}/download", (string slug, string name, string platform) =>
            HangarProjects.FirstOrDefault(p => p.Slug == slug && p.Platform == platform && p.Versions.Contains(name)) is { } p
                ? Results.Bytes(Jar(p.Name, name))
                : Results.NotFound());
    }
}
