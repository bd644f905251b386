using SQLite;
using SQLiteNetExtensions.Attributes;

using System.Collections.Generic;

namespace StorePlugin;

/// <summary>
/// Persisted through the data store registered in PluginMain.
/// </summary>
public class InstalledItem
{
    /// <summary>
    /// Not auto-incremented, so the caller must assign a unique Id. Every new item defaults to 0.
    /// </summary>
    [PrimaryKey]
    public int Id { get; set; }
    public DateTime InstalledOn { get; set; }

    //The store this item was installed via
    public string StoreName { get; set; } = string.Empty;

    //The store's id for the plugin installed
    public string EntryId { get; set; } = string.Empty;

    //The list of paths that got populated on install 
    [TextBlob(nameof(EntryInstalledFilesBlob))]
    public List<string> EntryInstalledFiles { get; set; } = new();
    public string EntryInstalledFilesBlob { get; set; } = string.Empty;

    //The version of the app/lib that was installed last - used to update with new versions
    public string InstalledVersion { get; set; } = string.Empty;
}
