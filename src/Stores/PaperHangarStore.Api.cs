/*
 * Reads Paper plugins from the Hangar API and turns them into store entries. Categories come from
 * a fixed table, with no request. Listing and search go through FetchPage, which sends platform
 * PAPER with the filter. GetEntry joins a project with its newest PAPER version to get the
 * version, download URL, file name and size. ToEntry maps a project to a StoreEntryVM keyed by its
 * namespace slug that installs into plugins, and each entry goes through PopulateInstallInfo
 * before it is returned.
 */
using ModuleShared;

using Newtonsoft.Json;

namespace StorePlugin.Stores;

/// <summary>
/// One paged shape serves both the project listings and the version lists.
/// </summary>
internal class HangarPage<T>
{
    [JsonProperty("pagination")]
    public HangarPagination Pagination { get; set; } = new HangarPagination();

    [JsonProperty("result")]
    public T[] Result { get; set; } = [];
}

internal class HangarPagination
{
    /// <summary>
    /// The number of all matches, which FetchPage reports as the total.
    /// </summary>
    [JsonProperty("count")]
    public int Count { get; set; }
}

internal class HangarProject
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("namespace")]
    public HangarNamespace Namespace { get; set; } = new HangarNamespace();

    [JsonProperty("category")]
    public string Category { get; set; } = string.Empty;

    [JsonProperty("description")]
    public string Description { get; set; } = string.Empty;

    [JsonProperty("avatarUrl")]
    public string AvatarUrl { get; set; } = string.Empty;

    /// <summary>
    /// Starts as an empty object, so a project without stats maps to 0 downloads and 0 stars.
    /// </summary>
    [JsonProperty("stats")]
    public HangarStats Stats { get; set; } = new HangarStats();
}

internal class HangarNamespace
{
    [JsonProperty("owner")]
    public string Owner { get; set; } = string.Empty;

    [JsonProperty("slug")]
    public string Slug { get; set; } = string.Empty;
}

internal class HangarStats
{
    [JsonProperty("downloads")]
    public int Downloads { get; set; }

    [JsonProperty("stars")]
    public int Stars { get; set; }
}

internal class HangarVersion
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Keyed by platform: PAPER, VELOCITY or WATERFALL.
    /// </summary>
    [JsonProperty("downloads")]
    public Dictionary<string, HangarDownload> Downloads { get; set; } = new Dictionary<string, HangarDownload>();
}

/// <summary>
/// GetEntry uses DownloadUrl when it is set and falls back to ExternalUrl; FileInfo may be absent,
/// and the code handles that.
/// </summary>
internal class HangarDownload
{
    [JsonProperty("fileInfo")]
    public HangarFileInfo FileInfo { get; set; }

    [JsonProperty("externalUrl")]
    public string ExternalUrl { get; set; }

    [JsonProperty("downloadUrl")]
    public string DownloadUrl { get; set; }
}

internal class HangarFileInfo
{
    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    [JsonProperty("sizeBytes")]
    public long SizeBytes { get; set; }
}

internal partial class PaperHangarStore
{
    /// <summary>
    /// HANGAR_API_URL points the store at another server; the value must end in a slash, because
    /// routes are appended straight after it.
    /// </summary>
    public static readonly string ServerBaseURI = Environment.GetEnvironmentVariable("HANGAR_API_URL") ?? "https://hangar.papermc.io/api/v1/";

    /// <summary>
    /// Sent with the listing and version requests, and used as the key into each version's
    /// Downloads.
    /// </summary>
    const string Platform = "PAPER";

    /// <summary>
    /// The API lists no categories; these are its fixed category values, with a readable name each.
    /// </summary>
    readonly Dictionary<string, string> CategoryNames = new()
    {
        { "admin_tools", "Admin Tools" },
        { "chat", "Chat" },
        { "dev_tools", "Developer Tools" },
        { "economy", "Economy" },
        { "gameplay", "Gameplay" },
        { "games", "Games" },
        { "protection", "Protection" },
        { "role_playing", "Role Playing" },
        { "world_management", "World Management" },
        { "misc", "Miscellaneous" },
    };

    /// <summary>
    /// Makes no request: page and pageSize are ignored and the whole table comes back. Each key
    /// becomes the Id that GetEntriesForCategory sends as category.
    /// </summary>
    public override Task<IEnumerable<IStoreCategory>> GetCategories(IStoreEntryType entryType, int page = 0, int pageSize = 50)
    {
        return Task.FromResult<IEnumerable<IStoreCategory>>(CategoryNames.Select(c => new StoreCategoryVM() { Id = c.Key, Name = c.Value }).ToList());
    }

    public override Task<PagedStoreRecords> GetEntriesForCategory(IStoreEntryType entryType, string categoryId, int page = 0, int pageSize = 50)
    {
        return FetchPage($"category={Uri.EscapeDataString(categoryId)}", page, pageSize);
    }

    public override Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50)
    {
        return FetchPage($"query={Uri.EscapeDataString(searchTerm)}", page, pageSize);
    }

    private async Task<PagedStoreRecords> FetchPage(string filter, int page, int pageSize)
    {
        // offset counts items: page 1 with pageSize 25 starts at item 25.
        var result = await GetJson<HangarPage<HangarProject>>($"{ServerBaseURI}projects?{filter}&platform={Platform}&offset={page * pageSize}&limit={pageSize}");
        if (result == null)
        {
            return PagedStoreRecords.Empty;
        }

        var entries = result.Result.Select(ToEntry).ToList();
        entries.ForEach(PopulateInstallInfo);
        return new PagedStoreRecords(result.Pagination.Count, page, pageSize, entries);
    }

    public override async Task<IStoreEntry> GetEntry(string id)
    {
        // The id is the namespace slug that ToEntry sets as Id.
        var project = await GetJson<HangarProject>($"{ServerBaseURI}projects/{id}");
        // limit=1 asks for just the newest PAPER version. An empty result leaves the version and
        // download empty and the file name at its fallback.
        var versions = await GetJson<HangarPage<HangarVersion>>($"{ServerBaseURI}projects/{id}/versions?limit=1&offset=0&platform={Platform}");
        if (project == null || versions == null)
        {
            return null;
        }

        // versions come newest first
        var entry = ToEntry(project);
        var version = versions.Result.FirstOrDefault();
        // A version without a PAPER entry leaves download null, so the URL is empty and SizeKB is
        // 0.
        var download = version?.Downloads.GetValueOrDefault(Platform);
        entry.Version = version?.Name ?? string.Empty;
        // A hosted download URL takes precedence over an external one.
        entry.DownloadUrl = download?.DownloadUrl ?? download?.ExternalUrl ?? string.Empty;
        // Without file info the name falls back to the slug: slug Example gives Example.jar, and
        // SizeKB is then 0.
        entry.FileName = download?.FileInfo?.Name ?? $"{project.Namespace.Slug}.jar";
        entry.SizeKB = (int)Math.Ceiling((download?.FileInfo?.SizeBytes ?? 0) / 1024.0);
        PopulateInstallInfo(entry);
        return entry;
    }

    private static StoreEntryVM ToEntry(HangarProject project)
    {
        // Id and Slug are both the namespace slug, and AuthorName and AuthorId are both the owner.
        // The single category becomes a one-item array. Stars go to RatingCount while RatingStars
        // stays null. DiscussionUrl ends in the site path owner/slug.
        return new StoreEntryVM()
        {
            Id = project.Namespace.Slug,
            Slug = project.Namespace.Slug,
            Name = project.Name,
            Description = project.Description,
            AuthorName = project.Namespace.Owner,
            AuthorId = project.Namespace.Owner,
            Categories = [project.Category],
            DownloadCount = project.Stats.Downloads,
            RatingCount = project.Stats.Stars,
            IconUrl = project.AvatarUrl ?? string.Empty,
            DiscussionUrl = $"https://hangar.papermc.io/{project.Namespace.Owner}/{project.Namespace.Slug}",
            InstallDir = "plugins",
        };
    }
}
