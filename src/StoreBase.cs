/*
 * Shared base for every store. Subclasses supply listing, search and lookup against their service,
 * while this class tracks installs as InstalledItem rows keyed by store Id and entry id, runs
 * installs as running tasks and deletes recorded files. InstallEntry fetches the entry, raises the
 * before event and calls the overridable InstallPlugin, which downloads the file and calls
 * RecordInstall; it then raises the after event. UpdateEntry is DeleteEntry followed by
 * InstallEntry. PopulateInstallInfo refreshes install status on entries from the datastore.
 */
using ModuleShared;

using Newtonsoft.Json;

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
    /// The class name, for example "SpigetStore". It is both the PluginMain dictionary key and the
    /// StoreName saved in each install record, so renaming a store class leaves its earlier records
    /// unmatched.
    /// </summary>
    public string Id => GetType().Name;
    
    internal HttpClient HttpClient { get; }
    internal IApplicationWrapper App { get; }
    /// <summary>
    /// Null when the app does not implement IQuiescable.
    /// </summary>
    internal IQuiescable Quiescable { get; }
    internal IRunningTasksManager RunningTasks { get; }

    protected readonly IDataStoreProvider datastore;

    protected const string UserAgent = "CaldaNix/AMP_DLM";

    /// <summary>
    /// Where the InstalledItem's files lie, below App.BaseDirectory.
    /// </summary>
    protected virtual string InstalledFilesDir => string.Empty;

    protected StoreBase(IApplicationWrapper app, IRunningTasksManager tasks, IDataStoreProvider datastore)
    {
        // Each store owns its client, so headers a subclass adds stay on that store only; a
        // request running past 30 seconds is cancelled and throws.
        HttpClient = new HttpClient(new HttpClientHandler())
        {
            Timeout = TimeSpan.FromSeconds(30)
        };

        App = app;
        Quiescable = app as IQuiescable;
        RunningTasks = tasks;
        this.datastore = datastore;
    }

    public virtual bool HasPaidEntries => false;
    public abstract Task<IEnumerable<IStoreCategory>> GetCategories(IStoreEntryType entryType, int page = 0, int pageSize = 50);
    public abstract Task<PagedStoreRecords> GetEntriesForCategory(IStoreEntryType entryType, string categoryId, int page = 0, int pageSize = 50);
    public abstract Task<IStoreEntry> GetEntry(string id);
    public abstract Task<PagedStoreRecords> Search(IStoreEntryType entryType, string searchTerm, int page = 0, int pageSize = 50);

    /// <returns>the default of T when the request fails</returns>
    protected async Task<T> GetJson<T>(string url)
    {
        // A deserialisation error is not caught here and reaches the caller.
        var response = await HttpClient.GetAsync(url);
        if (!response.IsSuccessStatusCode)
        {
            return default;
        }
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Files resolve as BaseDirectory/InstalledFilesDir/name, so recorded names must be relative to
    /// InstalledFilesDir.
    /// </summary>
    public Task<ActionResult> DeleteEntry(string id)
    {
        InstalledItem installItem = FindInstalledItem(id);
        if (installItem == null)
        {
            return Task.FromResult(ActionResult.FailureReason($"Entry {id} is not installed."));
        }

        // delete files
        foreach (var f in installItem.EntryInstalledFiles)
        {
            var filePath = Path.Combine(App.BaseDirectory, InstalledFilesDir, f);
            // Files already gone are skipped, so a partly removed install can still be
            // uninstalled.
            if (File.Exists(filePath))
            {
                try
                {
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    // Stops at the first file that cannot be deleted: earlier files stay deleted,
                    // and the record is kept so the uninstall can be retried.
                    return Task.FromResult(ActionResult.FailureReason($"Failed to delete file {f}: {ex.Message}"));
                }
            }
        }
        datastore.Delete(installItem);
        return Task.FromResult(ActionResult.Success);
    }

    /// <summary>
    /// Both branches set all three fields, so a reused entry object, such as a cached one, never
    /// keeps install state from an earlier call.
    /// </summary>
    protected void PopulateInstallInfo(IStoreEntry entry)
    {
        var installedEntry = FindInstalledItem(entry.Id);
        if (installedEntry != null)
        {
            entry.IsInstalled = true;
            entry.InstalledVersion = installedEntry.InstalledVersion;
            entry.InstalledDate = installedEntry.InstalledOn;
        }
        else
        {
            entry.IsInstalled = false;
            entry.InstalledVersion = string.Empty;
            entry.InstalledDate = null;
        }
    }

    public bool IsInstalled(string id)
    {
        // Matches both the entry id and this store's Id, so the same entry id in two stores is
        // tracked separately.
        return datastore.Table<InstalledItem>().Any(i => i.EntryId == id && i.StoreName == Id);
    }

    public async Task<PagedStoreRecords> GetInstalledEntries()
    {
        // Fetches each installed entry one at a time over the network; ids GetEntry cannot find
        // are left out, and all results come back as a single page.
        var installedIds = datastore.Get<InstalledItem>(i => i.StoreName == Id).Select(i => i.EntryId);
        List<IStoreEntry> result = [];
        foreach (var id in installedIds)
        {
            var entry = await GetEntry(id);
            if (entry != null)
            {
                result.Add(entry);
            }
        }
        return PagedStoreRecords.From(result);
    }

    public async Task<PagedStoreRecords> GetUpdates()
    {
        var installed = await GetInstalledEntries();
        // UpdateAvailable is true when the entry is installed and its store version string differs
        // from the recorded one; any difference counts.
        return PagedStoreRecords.From(installed.Records.Where(e => e.UpdateAvailable).ToList());
    }

    /// <returns>null if not installed</returns>
    protected InstalledItem FindInstalledItem(string id)
    {
        return datastore.Table<InstalledItem>().FirstOrDefault(i => i.EntryId == id && i.StoreName == Id);
    }

    public async Task<RunningTask> InstallEntry(string id)
    {
        var entry = await GetEntry(id);
        if (entry == null)
        {
            return RunningTask.FailureReason($"No such entry with id {id}");
        }

        // Uses the install info GetEntry just read, giving for example "Updating Foo to 2.0" when
        // installed and "Installing Foo 2.0" otherwise.
        var taskName = entry.IsInstalled ? "Updating " + entry.Name + " to " + entry.Version : "Installing " + entry.Name + " " + entry.Version;

        // The created task is returned at once while the install continues; errors inside are
        // reported through the task state, not to the caller.
        return RunningTasks.CreateTask(taskName, string.Empty, false, true, false).RunAsync(async (task) =>
        {
            try
            {
                BeforeInstallEntry?.Invoke(this, new EventArgs<IStoreEntry>(entry));
                var result = await InstallPlugin(entry, task);
                if (!result.Status)
                {
                    // AfterInstallEntry is raised only on success; BeforeInstallEntry has already
                    // run either way.
                    task.End(TaskState.Failed, result.Reason);
                    return;
                }
                AfterInstallEntry?.Invoke(this, new EventArgs<IStoreEntry>(entry));

                task.End(TaskState.Finished);
            }
            catch (Exception ex)
            {
                task.End(TaskState.Failed, "Failed to install " + entry.Name + ": " + ex.Message);
            }
        });
    }

    /// <summary>
    /// Downloads the entry's one file into its InstallDir and records it.
    /// </summary>
    protected virtual async Task<ActionResult> InstallPlugin(IStoreEntry storeEntry, RunningTask task)
    {
        // The cast requires a StoreEntryVM; any other entry type throws here, which InstallEntry's
        // catch turns into a failed task, so stores with their own entry type override this
        // method.
        var entry = (StoreEntryVM)storeEntry;
        if (string.IsNullOrWhiteSpace(entry.DownloadUrl))
        {
            return ActionResult.FailureReason($"No download URL for entry {entry.Name}");
        }

        // The recorded path is InstallDir/FileName relative to BaseDirectory, which matches the
        // empty default InstalledFilesDir that DeleteEntry combines with.
        var file = Path.Combine(entry.InstallDir, entry.FileName);
        Directory.CreateDirectory(Path.Combine(App.BaseDirectory, entry.InstallDir));
        if (!(await Utilities.DownloadFileWithProgressAsync(entry.DownloadUrl, Path.Combine(App.BaseDirectory, file), task, false, UserAgent)))
        {
            return ActionResult.FailureReason($"Failed to download {entry.Name}");
        }

        RecordInstall(entry, [file]);
        return ActionResult.Success;
    }

    // Save installed item info to datastore
    protected void RecordInstall(IStoreEntry entry, List<string> installedFiles)
    {
        // a reinstall replaces the entry's earlier record
        if (FindInstalledItem(entry.Id) is { } earlier)
        {
            datastore.Delete(earlier);
        }
        // A new id is one above the current maximum, or 1 on an empty table: with ids 1, 2 and 5
        // the next is 6. The earlier record is deleted first, so its id can be reused.
        var installedItem = new InstalledItem()
        {
            Id = datastore.Table<InstalledItem>().Select(i => i.Id).DefaultIfEmpty().Max() + 1,
            EntryId = entry.Id,
            StoreName = Id,
            InstalledOn = DateTime.UtcNow,
            InstalledVersion = entry.Version,
            EntryInstalledFiles = installedFiles
        };
        datastore.Add(installedItem);
    }

    public async Task<RunningTask> UpdateEntry(string id)
    {
        if (!IsInstalled(id))
        {
            return RunningTask.FailureReason($"Entry {id} is not installed.");
        }

        // The old files and record are removed before reinstalling, so if the install then fails
        // the entry is left not installed; the new task is named "Installing" because install info
        // is read again.
        var uninstallResult = await DeleteEntry(id);
        if (!uninstallResult.Status)
        {
            return RunningTask.FailureReason($"Failed to uninstall {id}: {uninstallResult.Reason}");
        }

        // Reinstall the entry
        return await InstallEntry(id);
    }

    public Task SetEntryEnabled(string id, bool enabled)
    {
        throw new NotSupportedException($"{Name} cannot enable or disable entries.");
    }

    public Task SetEntryAutoUpdate(string id, bool autoUpdate)
    {
        throw new NotSupportedException($"{Name} cannot update entries automatically.");
    }
}
