// Stand-in for the services that AMP, the host, hands a plug-in for one instance: its settings, its
// application, its data store and its running tasks, all kept in the instance folder.
using System.Reflection;

using Newtonsoft.Json;

using SQLite;

using SQLiteNetExtensions.Attributes;

namespace ModuleShared;

/// <summary>Loads settings from {instance}/Settings.json when there is one, else their defaults.</summary>
public class ConfigSerializer : IConfigSerializer
{
    private readonly string instanceFolder;

    public ConfigSerializer(string instanceFolder)
    {
        this.instanceFolder = instanceFolder;
    }

    public T Load<T>() where T : SettingStore, new()
    {
        var file = Path.Combine(instanceFolder, "Settings.json");
        return File.Exists(file) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(file)) : new T();
    }
}

/// <summary>The Minecraft server application of an instance; the plug-in matches its type name.</summary>
public class MinecraftApp : IApplicationWrapper
{
    public MinecraftApp(string baseDirectory)
    {
        BaseDirectory = baseDirectory;
    }

    public string BaseDirectory { get; }
    public bool WasStopped { get; private set; }

    public void Stop()
    {
        WasStopped = true;
    }
}

/// <summary>Records in a sqlite-net database file in the instance folder.</summary>
public class SqliteDataStore : IDataStoreProvider
{
    private readonly SQLiteConnection connection;

    public SqliteDataStore(string file)
    {
        connection = new SQLiteConnection(file);
    }

    public void RegisterRecordType<T>() where T : new()
    {
        connection.CreateTable<T>();
    }

    public IEnumerable<T> Table<T>() where T : new()
    {
        var records = connection.Table<T>().ToList();
        foreach (var (list, text) in TextBlobs<T>())
        {
            records.ForEach(r => list.SetValue(r, JsonConvert.DeserializeObject((string)text.GetValue(r) ?? string.Empty, list.PropertyType)));
        }
        return records;
    }

    public IEnumerable<T> Get<T>(Func<T, bool> predicate) where T : new()
    {
        return Table<T>().Where(predicate);
    }

    public void Add<T>(T record)
    {
        foreach (var (list, text) in TextBlobs<T>())
        {
            text.SetValue(record, JsonConvert.SerializeObject(list.GetValue(record)));
        }
        connection.Insert(record);
    }

    public void Delete<T>(T record)
    {
        connection.Delete(record);
    }

    private static IEnumerable<(PropertyInfo List, PropertyInfo Text)> TextBlobs<T>()
    {
        return typeof(T).GetProperties()
            .Select(p => (List: p, Attribute: p.GetCustomAttribute<TextBlobAttribute>()))
            .Where(p => p.Attribute is not null)
            .Select(p => (p.List, typeof(T).GetProperty(p.Attribute.TextProperty)));
    }
}

/// <summary>Creates tasks that run on the thread pool and end with a state and a message.</summary>
public class RunningTasksManager : IRunningTasksManager
{
    public RunningTask CreateTask(string name, string description, bool hidden, bool showProgress, bool cancellable)
    {
        return new RunningTask(name, description);
    }
}
