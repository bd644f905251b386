namespace StorePlugin;

public interface IStoreCategory
{
    string Id { get; }
    string Name { get; }
    string Description { get; }
    string IconUrl { get; }
    /// <summary>
    /// The name of an icon from the front end's icon font, where a category has no IconUrl.
    /// </summary>
    string IconName { get; }
}
