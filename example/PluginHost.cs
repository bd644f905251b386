// Does AMP's part for one instance folder and no more: registers the host services in a Unity
// container, resolves PluginMain, calls Init and invokes the WebMethods methods by name.
using System.Reflection;
using System.Runtime.ExceptionServices;

using ModuleShared;

using StorePlugin;

using Unity;

namespace Example;

public class PluginHost
{
    public PluginHost(string instanceFolder)
    {
        Directory.CreateDirectory(instanceFolder);
        App = new MinecraftApp(Path.GetFullPath(instanceFolder));
        var container = new UnityContainer();
        container.RegisterInstance<IConfigSerializer>(new ConfigSerializer(instanceFolder));
        container.RegisterInstance<IApplicationWrapper>(App);
        container.RegisterInstance<IDataStoreProvider>(new SqliteDataStore(Path.Combine(instanceFolder, "store.db")));
        container.RegisterInstance<IRunningTasksManager>(new RunningTasksManager());
        container.Resolve<PluginMain>().Init(out var api);
        Api = api;
    }

    public MinecraftApp App { get; }

    public WebMethodsBase Api { get; }

    /// <summary>
    /// Calls the [JSONMethod] of that name with the arguments in order, the rest at their defaults.
    /// A RunningTask that it returns is waited for to its end.
    /// </summary>
    public async Task<object> Invoke(string method, params string[] args)
    {
        var info = Api.GetType().GetMethods().FirstOrDefault(m => m.Name == method && m.IsDefined(typeof(JSONMethodAttribute)))
            ?? throw new MissingMethodException($"No API method {method}");
        var values = info.GetParameters().Select((p, i) => i < args.Length ? Convert.ChangeType(args[i], p.ParameterType) : p.DefaultValue).ToArray();
        object result;
        try
        {
            result = info.Invoke(Api, values);
            if (result is Task task)
            {
                await task;
                result = task.GetType().GetProperty("Result")?.GetValue(task);
            }
        }
        catch (TargetInvocationException e)
        {
            ExceptionDispatchInfo.Throw(e.InnerException);
            throw;
        }
        if (result is RunningTask running)
        {
            await running.Completion;
        }
        return result;
    }
}
