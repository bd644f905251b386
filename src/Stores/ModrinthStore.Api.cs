/*
 * Reads Minecraft mods and plugins from the Modrinth API and turns them into store entries.
 * GetCategories filters the site's category list down to mod and plugin categories. Listing and
 * search both go through FetchPage, which calls the search route with a facet on project type mod
 * or plugin. GetEntry joins a project with its newest version to get the version, download URL,
 * file name and size. ToEntry maps a project or a search hit to a StoreEntryVM, and each entry
 * goes through PopulateInstallInfo before it is returned.
 */
using ModuleShared;

using Newtonsoft.Json;

namespace StorePlugin.Stores;

internal class ModrinthCategory
{
    /// <summary>
    /// SVG text, not a URL.
    /// </summary>
    [JsonProperty("icon")]
    public string Icon { get; set; } = string.Empty;

    [JsonProperty("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// GetCategories keeps a category only when this is mod or plugin.
    /// </summary>
    [JsonProperty("project_type")]
    public string ProjectType { get; set; } = string.Empty;

    [JsonProperty("header")]
    public string Header { get; set; } = string.Empty;
}

internal class ModrinthSearchResult
{
    [JsonProperty("hits")]
    public ModrinthProject[] Hits { get; set; } = [];

    /// <summary>
    /// The count of all matches, which FetchPage reports as the total.
    /// </summary>
    [JsonProperty("total_hits")]
    public int TotalHits { get; set; }
}

/// <summary>
/// A project, or a search hit, which names its id project_id.
/// </summary>
internal class ModrinthProject
{
    [JsonProperty("id")]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// This setter is write-only and private: a search hit's project_id is stored into Id, so
    /// ToEntry reads one field whichever route the object came from.
    /// </summary>
    [JsonProperty("project_id")]
    private string ProjectId { set => Id = value; }

    [JsonProperty("slug")]
    public string Slug { get; set; } = string.Empty;

    [JsonProperty("project_type")]
    public string ProjectType { get; set; } = string.Empty;

    [JsonProperty("title")]
    public string Title { get; set; } = string.Empty;

    [JsonProperty("description")]
    public string Description { get; set; } = string.Empty;

    [JsonProperty("author")]
    public string Author { get; set; } = string.Empty;

    [JsonProperty("categories")]
    public string[] Categories { get; set; } = [];

    [JsonProperty("downloads")]
    public int Downloads { get; set; }

    [JsonProperty("icon_url")]
    public string IconUrl { get; set; } = string.Empty;

    [JsonProperty("source_url")]
    public string SourceUrl { get; set; } = string.Empty;
}

internal class ModrinthVersion
{
    [JsonProperty("version_number")]
    public string VersionNumber { get; set; } = string.Empty;

    [JsonProperty("files")]
    public ModrinthFile[] Files { get; set; } = [];
}

internal class ModrinthFile
{
    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("filename")]
    public string FileName { get; set; } = string.Empty;

    /// <summary>
    /// GetEntry prefers the file marked primary and otherwise takes the first file.
    /// </summary>
    [JsonProperty("primary")]
    public bool Primary { get; set; }

    [JsonProperty("size")]
    public long Size { get; set; }
}

internal partial class ModrinthStore
{
    /// <summary>
    /// MODRINTH_API_URL points the store at another server; the value must end in a slash, because
    /// routes are appended straight after it.
    /// </summary>
    public static readonly string ServerBaseURI = Environment.GetEnvironmentVariable("MODRINTH_API_URL") ?? "https://api.modrinth.com/v2/";

    /// <summary>
    /// What a server installs: mods go into mods/, plugins into plugins/.
    /// </summary>
    const string ProjectTypesFacet = "[\"project_type:mod\",\"project_type:plugin\"]";

    public override async Task<IEnumerable<IStoreCategory>> GetCategories(IStoreEntryType entryType, int page = 0, int pageSize = 50)
    {
        // All categories come in one array; a null response yields no categories.
        var categories = await GetJson<ModrinthCategory[]>(ServerBaseURI + "tag/category");
        if (categories == null)
        {
            return Array.Empty<IStoreCategory>();
        }

        // A name shared by a mod category and a plugin category is kept once, and the first one
        // wins. The name is also used as the Id, because GetEntriesForCategory puts the Id into a
        // categories facet and projects list their categories by name. The SVG text is escaped
        // into a data URI, so it can fill IconUrl.
        return categories.Where(c => c.ProjectType is "mod" or "plugin").DistinctBy(c => c.Name).Select(c => new StoreCategoryVM()
        {
            Id = c.Name,
            Name = c.Name,
            Description = c.Header,
            IconUrl = "data:image/svg+xml," + Uri.EscapeDataString(c.Icon),
        }).ToList();
    }

    public override Task<PagedStoreRecords> GetEntriesForCategory(IStoreEntryType entryType, string categoryId, int page = 0, int pageSize = 50)
    {
        // The category and the type list sit in separate inner arrays: categoryId magic gives
        // [["categories:magic"],["project_type:mod","project_type:plugin"]], and then the whole
        // string is escaped.
        return FetchPage($"facets={Uri.EscapeDataString($"[[\"categories:{categoryId}\"],{ProjectTypesFacet}]")}", page, pageSize);
    }

    public override Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50)
    {
        // A search sends the type list as its only facet group.
        return FetchPage($"query={Uri.EscapeDataString(searchTerm)}&facets={Uri.EscapeDataString($"[{ProjectTypesFacet}]")}", page, pageSize);
    }

    private async Task<PagedStoreRecords> FetchPage(string filter, int page, int pageSize)
    {
        // offset counts items: page 3 with pageSize 20 starts at item 60.
        var result = await GetJson<ModrinthSearchResult>($"{ServerBaseURI}search?{filter}&offset={page * pageSize}&limit={pageSize}");
        if (result == null)
        {
            return PagedStoreRecords.Empty;
        }

        // Hits defaults to an empty array, so a response without hits gives an empty page that
        // still carries the reported total.
        var entries = result.Hits.Select(ToEntry).ToList();
        entries.ForEach(PopulateInstallInfo);
        return new PagedStoreRecords(result.TotalHits, page, pageSize, entries);
    }

    public override async Task<IStoreEntry> GetEntry(string id)
    {
        // Two requests, made one after the other; if either one yields null, the entry is null.
        var project = await GetJson<ModrinthProject>($"{ServerBaseURI}project/{id}");
        var versions = await GetJson<ModrinthVersion[]>($"{ServerBaseURI}project/{id}/version");
        if (project == null || versions == null)
        {
            return null;
        }

        // versions come newest first
        var entry = ToEntry(project);
        var version = versions.FirstOrDefault();
        // Takes the primary file, else the first file. An empty version list, or a version without
        // files, leaves the version or file fields empty and SizeKB at 0.
        var file = version?.Files.FirstOrDefault(f => f.Primary) ?? version?.Files.FirstOrDefault();
        entry.Version = version?.VersionNumber ?? string.Empty;
        entry.DownloadUrl = file?.Url ?? string.Empty;
        entry.FileName = file?.FileName ?? string.Empty;
        // 2048 bytes give 2 KB, and 2049 bytes give 3.
        entry.SizeKB = (int)Math.Ceiling((file?.Size ?? 0) / 1024.0);
        PopulateInstallInfo(entry);
        return entry;
    }

    private static StoreEntryVM ToEntry(ModrinthProject project)
    {
        // AuthorId stays empty, and the categories pass through as names. DiscussionUrl is the
        // site path {type}/{slug}, so a mod with slug example ends in mod/example. A type of mod
        // installs to mods, and any other type installs to plugins.
        return new StoreEntryVM()
        {
            Id = project.Id,
            Slug = project.Slug,
            Name = project.Title,
            Description = project.Description,
            AuthorName = project.Author ?? string.Empty,
            Categories = project.Categories,
            DownloadCount = project.Downloads,
            IconUrl = project.IconUrl ?? string.Empty,
            SourceUrl = project.SourceUrl ?? string.Empty,
            DiscussionUrl = $"https://modrinth.com/{project.ProjectType}/{project.Slug}",
            InstallDir = project.ProjectType == "mod" ? "mods" : "plugins",
        };
    }
}
