/*
 * Reads Minecraft mods and Bukkit plugins from the CurseForge API and turns them into store
 * entries. GetCategories asks the categories route once per class. Listing and search both go
 * through FetchPage, which calls the mods search route and turns the response into one page of
 * entries. GetEntry fetches a single mod and adds its main file's version, download URL, file name
 * and size. ToEntry maps a mod to a StoreEntryVM and picks the install folder from the mod's
 * class, and each entry goes through PopulateInstallInfo before it is returned.
 */
using ModuleShared;

using Newtonsoft.Json;

namespace StorePlugin.Stores;

/// <summary>
/// Wraps each response read here: the payload is under data and the paging is under pagination.
/// </summary>
internal class CurseForgeResponse<T>
{
    [JsonProperty("data")]
    public T Data { get; set; }

    /// <summary>
    /// Starts as an empty object, so a response without pagination reads a TotalCount of 0 rather
    /// than null.
    /// </summary>
    [JsonProperty("pagination")]
    public CurseForgePagination Pagination { get; set; } = new CurseForgePagination();
}

internal class CurseForgePagination
{
    [JsonProperty("totalCount")]
    public int TotalCount { get; set; }
}

internal class CurseForgeCategory
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("iconUrl")]
    public string IconUrl { get; set; } = string.Empty;
}

internal class CurseForgeMod
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("slug")]
    public string Slug { get; set; } = string.Empty;

    [JsonProperty("summary")]
    public string Summary { get; set; } = string.Empty;

    /// <summary>
    /// This is a long here; ToEntry clamps it into the int DownloadCount.
    /// </summary>
    [JsonProperty("downloadCount")]
    public long DownloadCount { get; set; }

    [JsonProperty("classId")]
    public int ClassId { get; set; }

    [JsonProperty("categories")]
    public CurseForgeCategory[] Categories { get; set; } = [];

    /// <summary>
    /// Authors come in the same id-and-name shape, so they reuse this type; ToEntry reads only Name
    /// and Id from each.
    /// </summary>
    [JsonProperty("authors")]
    public CurseForgeCategory[] Authors { get; set; } = [];

    [JsonProperty("logo")]
    public CurseForgeLogo Logo { get; set; }

    [JsonProperty("links")]
    public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// GetEntry looks this id up in LatestFiles to find the file to install.
    /// </summary>
    [JsonProperty("mainFileId")]
    public int MainFileId { get; set; }

    [JsonProperty("latestFiles")]
    public CurseForgeFile[] LatestFiles { get; set; } = [];
}

internal class CurseForgeLogo
{
    [JsonProperty("thumbnailUrl")]
    public string ThumbnailUrl { get; set; } = string.Empty;
}

internal class CurseForgeFile
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("displayName")]
    public string DisplayName { get; set; } = string.Empty;

    [JsonProperty("fileName")]
    public string FileName { get; set; } = string.Empty;

    [JsonProperty("fileLength")]
    public long FileLength { get; set; }

    /// <summary>
    /// Null where the author allows no third-party download.
    /// </summary>
    [JsonProperty("downloadUrl")]
    public string DownloadUrl { get; set; }
}

internal partial class CurseForgeStore
{
    /// <summary>
    /// CURSEFORGE_API_URL points the store at another server; the value must end in a slash,
    /// because routes are appended straight after it.
    /// </summary>
    public static readonly string ServerBaseURI = Environment.GetEnvironmentVariable("CURSEFORGE_API_URL") ?? "https://api.curseforge.com/v1/";

    const int MinecraftGameId = 432;
    const int ModsClassId = 6;
    const int BukkitPluginsClassId = 5;

    public override async Task<IEnumerable<IStoreCategory>> GetCategories(IStoreEntryType entryType, int page = 0, int pageSize = 50)
    {
        var cats = new List<IStoreCategory>();
        // One request per class, joined in this order, so mod categories come before Bukkit plugin
        // categories.
        foreach (var classId in new[] { ModsClassId, BukkitPluginsClassId })
        {
            var result = await GetJson<CurseForgeResponse<CurseForgeCategory[]>>($"{ServerBaseURI}categories?gameId={MinecraftGameId}&classId={classId}");
            // A null response or null data adds nothing rather than failing, and a missing icon
            // becomes an empty string.
            cats.AddRange(result?.Data?.Select(c => new StoreCategoryVM() { Id = c.Id.ToString(), Name = c.Name, IconUrl = c.IconUrl ?? string.Empty }) ?? []);
        }
        return cats;
    }

    public override Task<PagedStoreRecords> GetEntriesForCategory(IStoreEntryType entryType, string categoryId, int page = 0, int pageSize = 50)
    {
        // The id is escaped because it goes straight into the query string.
        return FetchPage($"categoryId={Uri.EscapeDataString(categoryId)}", page, pageSize);
    }

    public override Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50)
    {
        return FetchPage($"searchFilter={Uri.EscapeDataString(searchTerm)}", page, pageSize);
    }

    /// <summary>
    /// The API takes one classId a request, so entries of other classes are left out here.
    /// </summary>
    private async Task<PagedStoreRecords> FetchPage(string filter, int page, int pageSize)
    {
        // index is an item offset, not a page number: page 2 with pageSize 50 asks from item 100.
        var result = await GetJson<CurseForgeResponse<CurseForgeMod[]>>($"{ServerBaseURI}mods/search?gameId={MinecraftGameId}&{filter}&index={page * pageSize}&pageSize={pageSize}");
        if (result?.Data == null)
        {
            return PagedStoreRecords.Empty;
        }

        // The search sends no classId, so hits of other classes are dropped here, and a page can
        // come back shorter than pageSize.
        var entries = result.Data.Where(m => m.ClassId is ModsClassId or BukkitPluginsClassId).Select(ToEntry).ToList();
        entries.ForEach(PopulateInstallInfo);
        // The total is the API's totalCount for the whole query, counted before that class filter.
        return new PagedStoreRecords(result.Pagination.TotalCount, page, pageSize, entries);
    }

    public override async Task<IStoreEntry> GetEntry(string id)
    {
        // A null response and a missing data field both end as a null entry.
        var mod = (await GetJson<CurseForgeResponse<CurseForgeMod>>($"{ServerBaseURI}mods/{id}"))?.Data;
        if (mod == null)
        {
            return null;
        }

        var entry = ToEntry(mod);
        // The main file is looked for only among LatestFiles; when it is not there, version,
        // download URL and file name stay empty and SizeKB is 0.
        var file = mod.LatestFiles.FirstOrDefault(f => f.Id == mod.MainFileId);
        entry.Version = file?.DisplayName ?? string.Empty;
        // A file whose DownloadUrl is null gives an empty URL here.
        entry.DownloadUrl = file?.DownloadUrl ?? string.Empty;
        entry.FileName = file?.FileName ?? string.Empty;
        // Rounded up to whole kilobytes: 1500 bytes is about 1.46 KB and becomes 2.
        entry.SizeKB = (int)Math.Ceiling((file?.FileLength ?? 0) / 1024.0);
        PopulateInstallInfo(entry);
        return entry;
    }

    /// <summary>
    /// Builds the fields that search hits and single mods share; version, download and file fields
    /// are left for GetEntry to fill.
    /// </summary>
    private static StoreEntryVM ToEntry(CurseForgeMod mod)
    {
        // Several authors are joined with commas, while AuthorId takes only the first author's id.
        // DownloadCount is clamped, so 3,000,000,000 becomes 2,147,483,647. Category ids become
        // strings. A Bukkit plugin installs to plugins, and every other class installs to mods.
        return new StoreEntryVM()
        {
            Id = mod.Id.ToString(),
            Slug = mod.Slug,
            Name = mod.Name,
            Description = mod.Summary,
            AuthorName = string.Join(", ", mod.Authors.Select(a => a.Name)),
            AuthorId = mod.Authors.FirstOrDefault()?.Id.ToString() ?? string.Empty,
            Categories = mod.Categories.Select(c => c.Id.ToString()).ToArray(),
            DownloadCount = (int)Math.Min(mod.DownloadCount, int.MaxValue),
            IconUrl = mod.Logo?.ThumbnailUrl ?? string.Empty,
            SourceUrl = mod.Links.GetValueOrDefault("sourceUrl") ?? string.Empty,
            DiscussionUrl = mod.Links.GetValueOrDefault("websiteUrl") ?? string.Empty,
            InstallDir = mod.ClassId == BukkitPluginsClassId ? "plugins" : "mods",
        };
    }
}
