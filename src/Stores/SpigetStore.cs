/*
 * Maps the SpiGet API's JSON onto the plugin's store model and installs its plugins.
 * SpigetResource and its parts mirror a resource's JSON; SpigetEntry wraps one resource as an
 * IStoreEntry and picks download and icon URLs from whichever fields are filled. SpigetStore lists
 * categories with two added meta-categories, fetches pages using SpiGet's paging headers, caches
 * single entries and installs into the server's plugins folder, extracting ZIP archives and moving
 * any other file. Installed file names are recorded relative to that folder, and InstalledFilesDir
 * points DeleteEntry there.
 */
using ModuleShared;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace StorePlugin.Stores;

/// <summary>
/// Only id and name come from the JSON; the other fields start empty, and GetCategories may fill
/// IconName from its hints.
/// </summary>
internal class SpigetCategory : IStoreCategory
{
    [JsonProperty("id")]
    public string Id { get; set; } = "";

    [JsonProperty("name")]
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string IconUrl { get; set; } = "";
    public string IconName { get; set; } = "";
}

public class SpigetResource
{
  [JsonProperty("id")]
  public int Id { get; set; } = 0;

  [JsonProperty("name")]
  public string Name { get; set; } = string.Empty;

  [JsonProperty("tag")]
  public string Tag { get; set; } = string.Empty;

  [JsonProperty("contributors")]
  public  string Contributors { get; set; } = string.Empty;

    [JsonProperty("likes")]
    public  int Likes { get; set; } = 0;

    [JsonProperty("file")]
    public SpigetFile File { get; set; } = new SpigetFile();

    [JsonProperty("testedVersions")]
    public string[] TestedVersions { get; set; } = Array.Empty<string>();

    [JsonProperty("links")]
    public Dictionary<string, string> Links { get; set; } = new Dictionary<string, string>();

    /// <summary>
    /// Has no initialiser, so it stays null when the JSON omits the rating.
    /// </summary>
    [JsonProperty("rating")]
    public Rating Rating { get; set; }

    [JsonProperty("releaseDate")]
    public int ReleaseDate { get; set; } = 0;

    [JsonProperty("updateDate")]
    public int UpdateDate { get; set; } = 0;

    [JsonProperty("downloads")]
    public int Downloads { get; set; } = 0;

    [JsonProperty("external")]
    public  bool External { get; set; } = false;

    [JsonProperty("premium")]
    public  bool Premium { get; set; } = false;

    [JsonProperty("price")]
    public  decimal Price { get; set; } = 0;

    [JsonProperty("currency")]
    public string Currency { get; set; } = string.Empty;

    [JsonProperty("icon")]
    public SpigetIcon Icon { get; set; } = new SpigetIcon();

    [JsonProperty("author")]
    public IdEntry Author { get; set; } = new IdEntry();

    [JsonProperty("category")]
    public IdEntry Category { get; set; } = new IdEntry();

    [JsonProperty("version")]
    public  SpigetVersion Version { get; set; } = new SpigetVersion();

    [JsonProperty("reviews")]
    public IdEntry[] Reviews { get; set; } = Array.Empty<IdEntry>();

    [JsonProperty("versions")]
    public IdEntry[] Versions { get; set; } = Array.Empty<IdEntry>();

    [JsonProperty("updates")]
    public IdEntry[] Updates { get; set; } = Array.Empty<IdEntry>();

    [JsonProperty("description")]
    public string Description { get; set; } = string.Empty;

    [JsonProperty("documentation")]
    public string Documentation { get; set; } = string.Empty;

    [JsonProperty("sourceCodeLink")]
    public string SourceCodeLink { get; set; } = string.Empty;

    [JsonProperty("donationLink")]
    public string DonationLink { get; set; } = string.Empty;
}

public class SpigetFile
{
    [JsonProperty("size")]
    public decimal Size { get; set; } = 0;

    [JsonProperty("type")]
    public string Type { get; set; } = string.Empty;

    [JsonProperty("sizeUnit")]
    public string SizeUnit { get; set; } = string.Empty;

    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("externalUrl")]
    public string ExternalUrl { get; set; } = string.Empty;
}

public class Rating
{
    [JsonProperty("count")]
    public int Count { get; set; } = 0;

    [JsonProperty("average")]
    public decimal Average { get; set; } = 0;
}

public class SpigetIcon
{
    [JsonProperty("url")]
    public string Url { get; set; } = string.Empty;

    [JsonProperty("data")]
    public string Data { get; set; } = string.Empty;
}

public class IdEntry
{
    [JsonProperty("id")]
    public int Id { get; set; }
}

public class SpigetVersion
{
    [JsonProperty("id")]
    public int Id { get; set; }

    [JsonProperty("uuid")]
    public string UUID { get; set; } = string.Empty;
}

/// <summary>
/// Wraps one SpigetResource and computes most members from it on each read. The constructor sets
/// the fields with no SpiGet source to empty values, and the store fills in install state.
/// </summary>
class SpigetEntry : IStoreEntry
{
    [JsonIgnore]
    internal readonly SpigetResource res;

    public SpigetEntry(SpigetResource spigetResource)
    {
        res = spigetResource;

        Dependencies = [];
        Provides = [];
        SourceUrl = "";
        ScreenshotUrls = [];
        InstalledVersion = "";
    }

    /// <summary>
    /// Id and Slug are both the numeric resource id as text, so 1234 becomes "1234"; the store uses
    /// this string as the EntryId in install records.
    /// </summary>
    public string Id => res.Id.ToString();
    public string Slug => res.Id.ToString();
    public string Name => res.Name;
    public string Description => res.Tag;
    /// <summary>
    /// The version's UUID string, not a number, so UpdateAvailable can only tell whether it differs
    /// from the recorded one.
    /// </summary>
    public string Version => this.res.Version.UUID;
    public string AuthorName => "";
    public string AuthorId => res.Author.Id.ToString();
    public string[] Tags => new[] { res.Tag };
    public string[] Categories => new[] { res.Category.Id.ToString() };
    public string[] Dependencies { get; }
    public string[] Provides { get; }
    public int DownloadCount => res.Downloads;
    /// <summary>
    /// Prefers ExternalUrl, then Url, and only when both are blank builds an API link from the
    /// resource and version ids: id 1234 with version 5678 gives ServerBaseURI +
    /// "resources/1234/download?version=5678".
    /// </summary>
    public string DownloadUrl
    {
        get
        {
            if (string.IsNullOrWhiteSpace(res.File?.ExternalUrl))
            {
                if (string.IsNullOrWhiteSpace(res.File?.Url))
                {
                    // Fall back to the "download latest version" URL
                    return $"{SpigetStore.ServerBaseURI}resources/{this.Id}/download?version={this.res.Version.Id}";
                }
                else
                {
                    return res.File.Url;
                }
            }
            else
            {
                return res.File.ExternalUrl;
            }
        }
    }
    public string SourceUrl { get; set; }
    public string IconUrl
    {
        get
        {
            if (string.IsNullOrWhiteSpace(res.Icon.Data))
            {
                if (string.IsNullOrWhiteSpace(res.Icon.Url))
                {
                    return string.Empty;
                }
                else
                {
                    return SpigetStore.ResourceBaseURI + res.Icon.Url;
                }
            }
            else
            {
                return "data:image/jpg;base64," + res.Icon.Data;
            }
        }
    }
    public string DiscussionUrl => "https://www.spigotmc.org/resources/" + this.Id;
    public string[] ScreenshotUrls { get; set; }
    public int? RatingStars { get; set; }
    /// <summary>
    /// Reports likes as the rating count.
    /// </summary>
    public int? RatingCount => this.res.Likes;
    /// <summary>
    /// Rounds Size up to a whole number without looking at SizeUnit, so 12.3 becomes 13.
    /// </summary>
    public int SizeKB => (int)Math.Ceiling(this.res.File.Size);

    public bool IsInstalled { get; set; }
    public string InstalledVersion { get; set; }
    public DateTime? InstalledDate { get; set; }

    public bool IsEnabled { get; set; }
    public bool AutoUpdate { get; set; }

    public static SpigetEntry From(SpigetResource res)
    {
        return new SpigetEntry(res);
    }
}

class SpigetStore : StoreBase
{
    /// <summary>
    /// Can be overridden with SPIGET_API_URL; paths are appended directly, so the value must end in
    /// a slash.
    /// </summary>
    public static readonly string ServerBaseURI = Environment.GetEnvironmentVariable("SPIGET_API_URL") ?? "https://api.spiget.org/v2/";
    public static readonly string ResourceBaseURI = "https://spigotmc.org/";

    /// <summary>
    /// Holds the entries GetEntry fetches, under the id string they were requested by, and is
    /// created with a 15-minute span.
    /// </summary>
    readonly InMemoryCache<string, SpigetEntry> EntryCache = new InMemoryCache<string, SpigetEntry>(TimeSpan.FromMinutes(15));

    /// <summary>
    /// Ids of the categories this store adds itself; GetEntriesForCategory checks for them before
    /// building a SpiGet URL.
    /// </summary>
    const string PopularMetaCategory = "__POPULAR__";
    const string InstalledMetaCategory = "__INSTALLED__";

    const string PluginsDir = "plugins";

    /// <summary>
    /// Keys are matched exactly, case included, against category names from SpiGet; the values are
    /// icon names.
    /// </summary>
    readonly Dictionary<string, string> CategoryIconHints = new()
    {
        { "Bungee - Spigot", "lan" },
        { "Bungee - Proxy", "lan"},
        { "Spigot", "faucet"},
        { "Transportation", "commute"},
        { "Chat", "chat"},
        { "Tools and Utilities", "construction"},
        { "Misc", "apps"},
        { "Libraries / APIs", "data_object"},
    };

    public SpigetStore(IApplicationWrapper app, IRunningTasksManager tasks, IDataStoreProvider datastore) : base(app, tasks, datastore)
    {
    }

    /// <summary>
    /// Makes DeleteEntry resolve recorded file names under the plugins folder, matching how
    /// InstallPlugin records them.
    /// </summary>
    protected override string InstalledFilesDir => PluginsDir;

    public override string Name => "SpiGet";

    public override string Description => "For Bukkit/Spigot/Paper/similar plugins. Powered by the SpiGet API which scrapes the Spigot forums for plugins.";

    public override string LogoUrl => "https://spiget.org/img/logo-text-x256.png";

    public override bool CanInstall => true;
    public override bool CanUninstall => true;
    public override bool CanUpdate => true;
    public override bool CanEnableDisable => true;

    public override string BrandColor1 => "#FEA501";
    public override string BrandColor2 => "#333";
    public override string BrandColor3 => "#fff";

    /// <summary>
    /// Neither page nor pageSize is used, since one request returns every category. An HTTP error
    /// or a null body gives an empty list.
    /// </summary>
    public override async Task<IEnumerable<IStoreCategory>> GetCategories(IStoreEntryType entryType, int page = 0, int pageSize = 50)
    {
        var response = await HttpClient.GetAsync(ServerBaseURI + "categories");
        if (!response.IsSuccessStatusCode)
        {
            return Array.Empty<IStoreCategory>();
        }

        var spigetCategories = JsonConvert.DeserializeObject<IEnumerable<SpigetCategory>>(await response.Content.ReadAsStringAsync());
        if (spigetCategories == null)
        {
            return Array.Empty<IStoreCategory>();
        }

        // replace missing icons with hints
        foreach (var cat in spigetCategories.Where(c => string.IsNullOrWhiteSpace(c.IconName)))
        {
            // IconName never comes from the JSON, so every category whose name has a hint receives
            // it.
            if (CategoryIconHints.TryGetValue(cat.Name, out var iconHint))
            {
                cat.IconName = iconHint;
            }
        }

        // convert to store categories
        var cats = spigetCategories.Select(StoreCategoryVM.CreateFrom).ToList();

        // add "popular" meta-category
        cats.Insert(0, new StoreCategoryVM()
        {
            Name = "Popular Plugins",
            Description = "Frequently downloaded plugins",
            IconName = "trophy",
            Id = PopularMetaCategory,
        });

        // add "installed" meta-category
        cats.Insert(1, new StoreCategoryVM()
        {
            Name = "Installed Plugins",
            Description = "Plugins installed on this server",
            IconName = "hard_drive_2",
            Id = InstalledMetaCategory,
        });

        // Popular comes first and Installed second, followed by SpiGet's categories in response
        // order.
        return cats;
    }

    public override async Task<PagedStoreRecords> GetEntriesForCategory(IStoreEntryType entryType, string categoryId, int page = 0, int pageSize = 50)
    {
        string url;
        // "Popular" meta-category has a different API endpoint
        if (categoryId == InstalledMetaCategory)
        {
            // Installed entries come back on one page, ignoring page and pageSize.
            return await GetInstalledEntries();
        }
        else if (categoryId == PopularMetaCategory)
        {
            // For example, page 2 with size 50 gives ServerBaseURI +
            // "resources?page=2&size=50&sort=-downloads".
            url = $"{ServerBaseURI}resources?page={page}&size={pageSize}&sort=-downloads";
        }
        else
        {
            url = $"{ServerBaseURI}categories/{categoryId}/resources?page={page}&size={pageSize}";
        }

        return await FetchPage(url);
    }

    public override Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50)
    {
        // Escaping keeps spaces and slashes in the term from breaking the path, so "world edit"
        // becomes "world%20edit".
        return FetchPage($"{ServerBaseURI}search/resources/{Uri.EscapeDataString(searchTerm)}?field=name&page={page}&size={pageSize}");
    }

    /// <summary>
    /// Reads one page of resources with its paging headers.
    /// </summary>
    private async Task<PagedStoreRecords> FetchPage(string url)
    {
        var response = await HttpClient.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            return PagedStoreRecords.Empty;
        }

        // The paging figures come from the response headers, not the body. GetValues throws when a
        // header is absent and int.Parse throws on a non-number, so all three headers are
        // required.
        int resultTotalCount = int.Parse(response.Headers.GetValues("X-Total").FirstOrDefault() ?? "0");
        int resultPageSize = int.Parse(response.Headers.GetValues("X-Page-Size").FirstOrDefault() ?? "0");
        int resultPage = int.Parse(response.Headers.GetValues("X-Page-Index").FirstOrDefault() ?? "0");

        var resources = JsonConvert.DeserializeObject<IEnumerable<SpigetResource>>(await response.Content.ReadAsStringAsync());
        if (resources == null)
        {
            return PagedStoreRecords.Empty;
        }

        // ToList makes the entries concrete, so the install info set on them is what the caller
        // receives rather than being lost on a fresh enumeration.
        var storeEntries = resources.Select(SpigetEntry.From).ToList();
        // Populate install status for all entries
        storeEntries.ForEach(PopulateInstallInfo);
        return new PagedStoreRecords(resultTotalCount, resultPage, resultPageSize, storeEntries);
    }

    public override async Task<IStoreEntry> GetEntry(string id)
    {
        // if cached, return the cached entry with fresh install info
        if (EntryCache.TryGetValue(id, out SpigetEntry entry))
        {
            // Install state may have changed since the entry was cached, so it is read again on
            // every hit.
            PopulateInstallInfo(entry);
            return entry;
        }

        // https://api.spiget.org/v2/resources/{resource id or name}?field={?}
        var response = await HttpClient.GetAsync(ServerBaseURI + "resources/" + id);
        if (!response.IsSuccessStatusCode)
        {
            // Null for an HTTP error or a null body, which InstallEntry reports as "No such
            // entry".
            return null;
        }

        var resource = JsonConvert.DeserializeObject<SpigetResource>(await response.Content.ReadAsStringAsync());
        if (resource == null)
        {
            return null;
        }

        var result = new SpigetEntry(resource);
        // Stored under the id string as requested, so requests for the same resource by different
        // strings are cached separately.
        EntryCache[id] = result;
        PopulateInstallInfo(result);
        return result;
    }

    protected override async Task<ActionResult> InstallPlugin(IStoreEntry storeEntry, RunningTask task)
    {
        // The cast needs a SpigetEntry, which this store's GetEntry returns.
        var entry = (SpigetEntry)storeEntry;
        if (string.IsNullOrWhiteSpace(entry.DownloadUrl))
        {
            return ActionResult.FailureReason($"No download URL for entry {entry.Name}");
        }

        // a SpiGet download URL ends in "download?version=N", which names no file
        var fname = entry.res.File.Type == "external" ? Path.GetFileName(entry.DownloadUrl.Split('?')[0]) : entry.Id + entry.res.File.Type;

        // download file
        var ext = entry.res.File.Type == "external"
            ? Path.GetExtension(fname) // the "file-type-indicator" HACK which may BREAK
            : entry.res.File.Type; // resource file-type should be the correct archive type

        // The GUID keeps concurrent installs from colliding, and the extension is kept so a ZIP is
        // recognised below. For id 1234 and a file type of ".jar", fname is "1234.jar" and ext is
        // ".jar"; for an external link ending in "foo.zip?x=1", fname is "foo.zip" and ext is
        // ".zip".
        var tempPath = Path.Combine(Path.GetTempPath(), $"{entry.Id}-{Guid.NewGuid()}{ext}");
        if (!(await Utilities.DownloadFileWithProgressAsync(entry.DownloadUrl, tempPath, task, false, UserAgent)))
        {
            return ActionResult.FailureReason($"Failed to download {entry.Name}");
        }

        if (OperatingSystem.IsWindows())
        {
            File.SetAttributes(tempPath, FileAttributes.Temporary); // Potential performance boost for C#/Java plugins (fewer rewrites)
        }

        // if zip file, extract to plugins folder
        List<string> installedFiles = new();
        // Only a ".zip" extension, in any letter case, is extracted; every other type, such as a
        // jar, is moved into place under fname.
        if (ext.Equals(".zip", StringComparison.OrdinalIgnoreCase))
        {
            var pluginsDir = Path.Combine(App.BaseDirectory, PluginsDir);
            Directory.CreateDirectory(pluginsDir);

            try
            {
                await Utilities.ExtractZipArchiveAsync(tempPath, pluginsDir, null, null, null, true);
                using (var archive = ZipFile.OpenRead(tempPath))
                {
                    // Entries with an empty Name are directory entries and are left out. Files are
                    // recorded by their full path inside the archive, which is also their path
                    // relative to the plugins folder.
                    installedFiles.AddRange(archive.Entries.Where(f => f.Name.Length > 0).Select(f => f.FullName));
                }
            }
            catch (Exception e)
            {
                // When extraction fails, the temp file is removed and no install record is
                // written.
                File.Delete(tempPath);
                return ActionResult.FailureReason($"Failed to extract {entry.Name}: {e.Message}");
            }
        }
        else // else, move file to plugins folder
        {
            Directory.CreateDirectory(Path.Combine(App.BaseDirectory, PluginsDir));
            var dest = Path.Combine(App.BaseDirectory, PluginsDir, fname);
            // Overwriting is allowed so that a reinstall or update replaces a plugin file with the
            // same name.
            File.Move(tempPath, dest, true);
            installedFiles.Add(fname);
            if (OperatingSystem.IsWindows())
            {
                File.SetAttributes(dest, FileAttributes.Normal); // Reset file attributes (previously temp -> normal)
            }
        }

        RecordInstall(entry, installedFiles);

        // After a move the temp path no longer exists and File.Delete does nothing, so this line
        // only removes a ZIP download.
        File.Delete(tempPath); // always
        return ActionResult.Success;
    }
}
