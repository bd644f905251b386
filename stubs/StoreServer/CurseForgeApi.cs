// CurseForge part of the store stand-in: categories, mod search by class, category and
// searchFilter with index and pageSize, mods, and downloads made from each mod's own data. Every
// API request needs an x-api-key header; the file downloads, as on the real CDN, do not.
namespace StoreServer;

public static partial class StoreServer
{
    record CurseForgeMod(int Id, string Name, int ClassId, int CategoryId, int Downloads, string Version, bool Distributable = true)
    {
        /// <summary>
        /// File ids are the mod id plus 1000, so 2001 has file 3001, while CurseForge assigns file
        /// ids independently of mod ids.
        /// </summary>
        public int FileId => Id + 1000;
        public string FileName => $"{Name.Replace(" ", "")}-{Version}.jar";
    }

    static readonly (int Id, int ClassId, string Name)[] CurseForgeCategories =
    [
        (406, 6, "World Gen"),
        (423, 6, "Map and Information"),
        (123, 5, "Admin Tools"),
        (124, 5, "Chat Related"),
    ];

    static readonly CurseForgeMod[] CurseForgeMods =
    [
        new(2001, "Biomes Galore", 6, 406, 70000, "2.0.0"),
        new(2002, "Terra Tweaks", 6, 406, 31000, "1.3.5"),
        new(2003, "Atlas Map", 6, 423, 150000, "4.1.0", false),
        new(2004, "Admin Toolkit", 5, 123, 8000, "3.0.2"),
        new(2005, "Chat Filter", 5, 124, 5600, "1.9.0"),
        new(2006, "Staff Chat", 5, 124, 2100, "0.4.0"),
    ];

    static object CurseForgeJson(HttpRequest request, CurseForgeMod m) => new
    {
        id = m.Id,
        gameId = 432,
        name = m.Name,
        slug = m.Name.ToLowerInvariant().Replace(' ', '-'),
        summary = $"{m.Name}, a Minecraft {(m.ClassId == 6 ? "mod" : "Bukkit plugin")}",
        downloadCount = m.Downloads,
        classId = m.ClassId,
        categories = CurseForgeCategories.Where(c => c.Id == m.CategoryId).Select(c => new { id = c.Id, name = c.Name }),
        authors = new[] { new { id = m.Id % 5, name = "stub-author" } },
        logo = new { thumbnailUrl = $"https://cdn.example.invalid/{m.Id}.png" },
        links = new { websiteUrl = $"https://www.curseforge.com/minecraft/{m.Id}", sourceUrl = (string)null },
        mainFileId = m.FileId,
        allowModDistribution = m.Distributable,
        latestFiles = new[]
        {
            new
            {
                id = m.FileId,
                displayName = m.Version,
                fileName = m.FileName,
                fileLength = Jar(m.Name, m.Version).Length,
                downloadUrl = m.Distributable ? $"{BaseUrl(request)}/curseforge/files/{m.FileId}/{m.FileName}" : null,
            },
        },
    };

    static void MapCurseForge(WebApplication app)
    {
        // Any non-empty x-api-key passes this filter, while CurseForge itself answers 403 to keys
        // it has not issued as well as to a missing one.
        var api = app.MapGroup("/curseforge/v1").AddEndpointFilter((context, next) =>
            string.IsNullOrEmpty(context.HttpContext.Request.Headers["x-api-key"]) ? ValueTask.FromResult<object>(Results.StatusCode(403)) : next(context));
        api.MapGet("/categories", (int gameId, int? classId) =>
            Results.Json(new
            {
                data = CurseForgeCategories.Where(c => gameId == 432 && (classId == null || c.ClassId == classId)).Select(c => new
                {
                    id = c.Id,
                    gameId,
                    name = c.Name,
                    slug = c.Name.ToLowerInvariant().Replace(' ', '-'),
                    iconUrl = $"https://cdn.example.invalid/category-{c.Id}.png",
                    classId = c.ClassId,
                    parentCategoryId = c.ClassId,
                    isClass = false,
                }),
            }));
        // No sortField or sortOrder is read, so results keep the order of CurseForgeMods, whereas
        // CurseForge sorts by them.
        api.MapGet("/mods/search", (HttpRequest request, int gameId, int? classId, int? categoryId, string searchFilter, int index = 0, int pageSize = 50) =>
        {
            var found = CurseForgeMods
                .Where(m => gameId == 432 && (classId == null || m.ClassId == classId) && (categoryId == null || m.CategoryId == categoryId) && Has(m.Name, searchFilter))
                .ToList();
            var page = found.Skip(index).Take(Math.Min(pageSize, 50)).ToList();
            return Results.Json(new
            {
                data = page.Select(m => CurseForgeJson(request, m)),
                pagination = new { index, pageSize, resultCount = page.Count, totalCount = found.Count },
            });
        });
        api.MapGet("/mods/{id:int}", (HttpRequest request, int id) =>
            CurseForgeMods.FirstOrDefault(m => m.Id == id) is { } m ? Results.Json(new { data = CurseForgeJson(request, m) }) : Results.NotFound());
        app.MapGet("/curseforge/files/{fileId:int}/{file}", (int fileId) =>
            CurseForgeMods.FirstOrDefault(m => m.FileId == fileId && m.Distributable) is { } m ? Results.Bytes(Jar(m.Name, m.Version)) : Results.NotFound());
    }
}
