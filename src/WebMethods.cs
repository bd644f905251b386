/*
 * Exposes the stores over the web API. Each method looks up a store by name in the dictionary
 * PluginMain built and forwards the call to it, while the permission attributes separate browsing
 * from installing.
 */
using ModuleShared;

using System.Collections.Generic;

namespace StorePlugin;

internal class WebMethods : WebMethodsBase
{
    /// <summary>
    /// The same dictionary instance PluginMain fills, keyed by store class name such as
    /// "SpigetStore", not by the display Name.
    /// </summary>
    private Dictionary<string, StoreBase> stores;
    private readonly Settings settings;

    public WebMethods(Dictionary<string, StoreBase> stores, Settings settings)
    {
        this.stores = stores;
        this.settings = settings;
    }

    #region Permissions

    public enum StorePermissions
    {
        BrowseStores,
        InstallStoreEntries
    }

    #endregion Permissions

    #region API Methods

    [JSONMethod]
    [RequiresPermissions(StorePermissions.BrowseStores)]
    public IEnumerable<IStoreInfo> GetAvailableStores()
    {
        return stores.Values.Cast<IStoreInfo>();
    }

    [JSONMethod]
    [RequiresPermissions(StorePermissions.BrowseStores)]
    public Task<IEnumerable<IStoreCategory>> GetStoreCategories(string StoreName)
    {
        // An unknown StoreName throws KeyNotFoundException here, as in every method below, rather
        // than returning an empty result. Categories are always requested with page 0 and size 50.
        var store = stores[StoreName];
        return store.GetCategories(EmptyStoreEntryType.Instance, 0, 50);
    }

    [JSONMethod]
    [RequiresPermissions(StorePermissions.BrowseStores)]
    public Task<PagedStoreRecords> GetStoreEntriesForCategory(string StoreName, string CategoryId, int page = 0, int pageSize = 50)
    {
        var store = stores[StoreName];
        return store.GetEntriesForCategory(EmptyStoreEntryType.Instance, CategoryId, page, pageSize);
    }

    [JSONMethod]
    [RequiresPermissions(StorePermissions.BrowseStores)]
    public Task<PagedStoreRecords> SearchStore(string StoreName, string SearchQuery, int page = 0, int pageSize = 50)
    {
        var store = stores[StoreName];
        return store.Search(EmptyStoreEntryType.Instance, SearchQuery, page, pageSize);
    }


    [JSONMethod]
    [RequiresPermissions(StorePermissions.InstallStoreEntries)]
    public Task<RunningTask> InstallStoreEntry(string StoreName, string EntryId)
    {
        var store = stores[StoreName];
        if (settings.Stores.ShutdownAppBeforeInstall)
        {
            // Stops the app before the install task is even created; nothing in this method starts
            // it again.
            store.App.Stop();
        }
        return store.InstallEntry(EntryId);
    }

    #endregion API Methods
}
