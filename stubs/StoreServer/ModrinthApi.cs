// Modrinth part of the store stand-in: categories, search with facets, query, offset and limit,
// projects with their versions, and downloads made from each project's own data.
using System.Text.Json;

namespace StoreServer;

public static partial class StoreServer
{
    record ModrinthProject(string Id, string Slug, string Type, string Title, string Category, int Downloads, string[] Versions);

    static readonly (string Name, string Type)[] ModrinthCategories =
    [
        ("adventure", "mod"),
        ("utility", "mod"),
        ("utility", "plugin"),
        ("economy", "plugin"),
        ("decoration", "resourcepack"),
    ];

    static readonly ModrinthProject[] ModrinthProjects =
    [
        new("AbCd1234", "questline", "mod", "Questline", "adventure", 40000, ["1.2.0", "1.1.0"]),
        new("EfGh5678", "dungeon-depths", "mod", "Dungeon Depths", "adventure", 22000, ["0.8.1"]),
        new("IjKl9012", "minimap", "mod", "Minimap", "utility", 90000, ["3.0.1"]),
        new("MnOp3456", "chestshops", "plugin", "ChestShops", "economy", 12000, ["2.5.0", "2.4.0"]),
        new("QrSt7890", "easywarps", "plugin", "EasyWarps", "utility", 7000, ["1.0.0"]),
        new("UvWx2468", "cozy-blocks", "resourcepack", "Cozy Blocks", "decoration", 3000, ["1.0.0"]),
    ];

    /// <summary>
    /// versions holds the project's own version numbers here, whereas Modrinth lists version ids in
    /// a project and game versions in a search hit.
    /// </summary>
    static object ModrinthJson(ModrinthProject p, string hitOrProjectId) => new Dictionary<string, object>
    {
        [hitOrProjectId] = p.Id,
        ["slug"] = p.Slug,
        ["project_type"] = p.Type,
        ["title"] = p.Title,
        ["description"] = $"{p.Title}, a {p.Category} {p.Type}",
        ["author"] = "stub-author",
        ["categories"] = new[] { p.Category },
        ["downloads"] = p.Downloads,
        ["icon_url"] = $"https://cdn.example.invalid/{p.Slug}.png",
        ["versions"] = p.Versions,
    };

    /// <summary>
    /// facets: AND between the inner lists, OR inside one; each facet is "key:value".
    /// </summary>
    static bool ModrinthMatches(ModrinthProject p, string[][] facets)
    {
        // Only categories and project_type facets are understood. Any other key, such as versions,
        // which Modrinth accepts, makes its group match nothing.
        return facets.All(any => any.Any(facet => facet.Split(':', 2) switch
        {
            ["categories", var value] => p.Category == value,
            ["project_type", var value] => p.Type == value,
            _ => false,
        }));
    }

    static void MapModrinth(RouteGroupBuilder api)
    {
        api.MapGet("/tag/category", () => Results.Json(ModrinthCategories.Select(c => new
        {
            icon = $"<svg xmlns=\"http://www.w3.org/2000/svg\"><title>{c.Name}</title></svg>",
            name = c.Name,
            project_type = c.Type,
            header = "categories",
        })));
        // The index sort parameter is not read, so hits keep array order.
        api.MapGet("/search", (string query, string facets, int offset = 0, int limit = 10) =>
        {
            var found = ModrinthProjects
                .Where(p => Has(p.Title, query) && ModrinthMatches(p, JsonSerializer.Deserialize<string[][]>(facets ?? "[]")))
                .ToList();
            return Results.Json(new { hits = found.Skip(offset).Take(limit).Select(p => ModrinthJson(p, "project_id")), offset, limit, total_hits = found.Count });
        });
        api.MapGet("/project/{id}", (string id) =>
            ModrinthProjects.FirstOrDefault(p => p.Id == id || p.Slug == id) is { } p ? Results.Json(ModrinthJson(p, "id")) : Results.NotFound());
        api.MapGet("/project/{id}/version", (HttpRequest request, string id) =>
        {
            if (ModrinthProjects.FirstOrDefault(p => p.Id == id || p.Slug == id) is not { } p)
            {
                return Results.NotFound();
            }
            return Results.Json(p.Versions.Select(v => new
            {
                id = $"{p.Id}-{v}",
                project_id = p.Id,
                name = $"{p.Title} {v}",
                version_number = v,
                files = new[]
                {
                    new { url = $"{BaseUrl(request)}/modrinth/v2/files/{p.Id}/{v}/{p.Slug}-{v}.jar", filename = $"{p.Slug}-{v}.jar", primary = true, size = Jar(p.Title, v).Length },
                },
            }));
        });
        api.MapGet("/files/{id}/{version}/{file}", (string id, string version) =>
            ModrinthProjects.FirstOrDefault(p => p.Id == id && p.Versions.Contains(version)) is { } p ? Results.Bytes(Jar(p.Title, version)) : Results.NotFound());
    }
}
