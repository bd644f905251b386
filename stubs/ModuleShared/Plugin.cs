// Stand-in for the plug-in surface of AMP's SDK (ModuleShared), which is not to be had: the base
// classes and attributes that a plug-in derives from and that AMP reads. Only what src/ calls.
namespace ModuleShared;

public abstract class AMPPlugin
{
    public abstract void Init(out WebMethodsBase APIMethods);
    public virtual IEnumerable<SettingStore> SettingStores => Array.Empty<SettingStore>();
    public virtual bool HasFrontendContent => false;
}

/// <summary>AMP serves the [JSONMethod] methods of a plug-in's WebMethodsBase as its JSON API.</summary>
public abstract class WebMethodsBase
{
}

[AttributeUsage(AttributeTargets.Method)]
public class JSONMethodAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Method)]
public class RequiresPermissionsAttribute : Attribute
{
    public RequiresPermissionsAttribute(object permission)
    {
        Permission = permission;
    }

    public object Permission { get; }
}

public abstract class SettingStore
{
}

public abstract class SettingSectionStore
{
}

public class EventArgs<T> : EventArgs
{
    public EventArgs(T value)
    {
        Value = value;
    }

    public T Value { get; }
}

public class ActionResult
{
    public bool Status { get; private init; }
    public string Reason { get; private init; } = string.Empty;

    public static ActionResult Success => new() { Status = true };

    public static ActionResult FailureReason(string reason) => new() { Reason = reason };
}

public static class CollectionExtensions
{
    public static void AddIfNotContains<T>(this ICollection<T> list, T item)
    {
        if (!list.Contains(item))
        {
            list.Add(item);
        }
    }

    public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
    {
        foreach (var item in items)
        {
            action(item);
        }
    }
}
