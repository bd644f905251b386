using ModuleShared;

using System.Net.Http;

namespace StorePlugin;

internal abstract class StoreBase : IStoreInfo
{
    public EventHandler<EventArgs<IStoreEntry>> BeforeInstallEntry;
    public EventHandler<EventArgs<IStoreEntry>> AfterInstallEntry;
    public EventHandler<EventArgs<IStoreEntry>> BeforeUninstallEntry;
    public EventHandler<EventArgs<IStoreEntry>> AfterUninstallEntry;

    public abstract string Name { get; }
    public abstract string Description { get; }
    public abstract string LogoUrl { get; }
    public abstract string BrandColor1 { get; }
    public abstract string BrandColor2 { get; }
    public abstract string BrandColor3 { get; }
    public abstract bool CanInstall { get; }
    public abstract bool CanUninstall { get; }
    public abstract bool CanUpdate { get; }
    public abstract bool CanEnableDisable { get; }

    /// <summary>
    /// The runtime type name, such as "CurseForgeStore", not the display Name. It is the same key
    /// PluginMain stores instances under, and API callers must pass it.
    /// </summary>
    public string Id => GetType().Name;
    
    internal HttpClient HttpClient { get; }
    internal IApplicationWrapper App { get; }
    internal IQuiescable Quiescable { get; }
    internal IRunningTasksManager RunningTasks { get; }

    protected StoreBase(IApplicationWrapper app, IRunningTasksManager tasks)
    {
        // Each store owns its own client. A request running past 30 seconds is cancelled and
        // throws TaskCanceledException.
        HttpClient = new HttpClient(new HttpClientHandler())
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        App = app;
        // Null when the app does not implement IQuiescable, so callers must check before using it.
        Quiescable = app as IQuiescable;
        RunningTasks = tasks;
    }

    public virtual bool HasPaidEntries => false;
    /// <summary>
    /// Pages are zero-based, matching PagedStoreRecords.PageIndex. Each call defaults to the first
    /// 50 items.
    /// </summary>
    public abstract Task<IEnumerable<IStoreCategory>> GetCategories(IStoreEntryType entryType, int page = 0, int pageSize = 50);
    public abstract Task<PagedStoreRecords> GetEntriesForCategory(IStoreEntryType entryType, string categoryId, int page = 0, int pageSize = 50);
    public abstract Task<IStoreEntry> GetEntry(string id);
    public abstract Task<PagedStoreRecords> GetInstalledEntries();
    public abstract Task<PagedStoreRecords> GetUpdates();
    public abstract Task<RunningTask> InstallEntry(string id);
    public abstract Task<ActionResult> DeleteEntry(string id);
    public abstract Task<RunningTask> UpdateEntry(string id);
    public abstract Task SetEntryEnabled(string id, bool enabled);
    public abstract Task SetEntryAutoUpdate(string id, bool autoUpdate);
    public abstract Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50);
}
