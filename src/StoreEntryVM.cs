/*
 * Carries one store entry as the API returns it. Each store builds it from a site's record with
 * its own ToEntry, fills the version and file fields in GetEntry, then passes it to
 * PopulateInstallInfo.
 */
using Newtonsoft.Json;

namespace StorePlugin;

/// <summary>
/// An entry with settable properties, which a store fills from its own records. InstallDir and
/// FileName say where StoreBase installs its one download.
/// </summary>
internal class StoreEntryVM : IStoreEntry
{
    public string Id { get; set; } = string.Empty;
    public string Slug { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string AuthorName { get; set; } = string.Empty;
    public string AuthorId { get; set; } = string.Empty;
    public string[] Tags { get; set; } = [];
    public string[] Categories { get; set; } = [];
    public string[] Dependencies { get; set; } = [];
    public string[] Provides { get; set; } = [];
    /// <summary>
    /// This is an int, so a store whose counts come as a long clamps them before setting this.
    /// </summary>
    public int DownloadCount { get; set; }
    public string DownloadUrl { get; set; } = string.Empty;
    public string SourceUrl { get; set; } = string.Empty;
    public string IconUrl { get; set; } = string.Empty;
    public string DiscussionUrl { get; set; } = string.Empty;
    public string[] ScreenshotUrls { get; set; } = [];
    public int? RatingStars { get; set; }
    public int? RatingCount { get; set; }
    /// <summary>
    /// Each store rounds the byte size up to whole kilobytes, so 1025 bytes gives 2.
    /// </summary>
    public int SizeKB { get; set; }
    public bool IsInstalled { get; set; }
    public string InstalledVersion { get; set; } = string.Empty;
    public DateTime? InstalledDate { get; set; }
    public bool IsEnabled { get; set; }
    public bool AutoUpdate { get; set; }

    /// <summary>
    /// Newtonsoft skips these two, so the install location never shows in the serialized entry, yet
    /// the install code can still read it from the object.
    /// </summary>
    [JsonIgnore]
    public string InstallDir { get; set; } = string.Empty;
    [JsonIgnore]
    public string FileName { get; set; } = string.Empty;
}
