// Stand-in for the host services of AMP's SDK (ModuleShared) that a plug-in receives through the
// Unity container, and for its running tasks. Only what src/ and example/ call.
namespace ModuleShared;

public interface IConfigSerializer
{
    T Load<T>() where T : SettingStore, new();
}

public interface IApplicationWrapper
{
    string BaseDirectory { get; }
    void Stop();
}

/// <summary>An application that can be brought to a quiet state; no stand-in app implements it.</summary>
public interface IQuiescable
{
}

public interface IDataStoreProvider
{
    void RegisterRecordType<T>() where T : new();
    IEnumerable<T> Table<T>() where T : new();
    IEnumerable<T> Get<T>(Func<T, bool> predicate) where T : new();
    void Add<T>(T record);
    void Delete<T>(T record);
}

public interface IRunningTasksManager
{
    RunningTask CreateTask(string name, string description, bool hidden, bool showProgress, bool cancellable);
}

public enum TaskState
{
    Running,
    Finished,
    Failed,
}

public class RunningTask
{
    private readonly TaskCompletionSource completion = new();

    public RunningTask(string name, string description)
    {
        Name = name;
        Description = description;
    }

    public string Name { get; }
    public string Description { get; }
    public TaskState State { get; private set; } = TaskState.Running;
    public string Message { get; private set; } = string.Empty;
    public int ProgressPercent { get; set; }

    /// <summary>Completes when the task has ended.</summary>
    [Newtonsoft.Json.JsonIgnore]
    public Task Completion => completion.Task;

    public static RunningTask FailureReason(string reason)
    {
        var task = new RunningTask("Failed", string.Empty);
        task.End(TaskState.Failed, reason);
        return task;
    }

    /// <summary>Starts the work; a task that it leaves running is ended Failed.</summary>
    public RunningTask RunAsync(Func<RunningTask, Task> work)
    {
        Task.Run(async () =>
        {
            try
            {
                await work(this);
                End(TaskState.Failed, "The task did not end.");
            }
            catch (Exception ex)
            {
                End(TaskState.Failed, ex.Message);
            }
        });
        return this;
    }

    /// <summary>The first end counts; later calls change nothing.</summary>
    public void End(TaskState state, string message = null)
    {
        lock (completion)
        {
            if (State != TaskState.Running)
            {
                return;
            }
            State = state;
            Message = message ?? string.Empty;
        }
        completion.SetResult();
    }
}
