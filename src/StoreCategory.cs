/*
 * A settable category record that can be copied from any IStoreCategory, and one shared category
 * whose fields are all empty strings.
 */
using ModuleShared;

namespace StorePlugin;

internal class StoreCategoryVM : IStoreCategory
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string IconUrl { get; set; } = string.Empty;
    public string IconName { get; set; } = string.Empty;

    /// <summary>
    /// Builds a new object field by field; the source object is not changed.
    /// </summary>
    public static StoreCategoryVM CreateFrom(IStoreCategory storeCategory)
    {
        return new StoreCategoryVM
        {
            Id = storeCategory.Id,
            Name = storeCategory.Name,
            Description = storeCategory.Description,
            IconUrl = storeCategory.IconUrl,
            IconName = storeCategory.IconName,
        };
    }
}

public class EmptyStoreCategory : IStoreCategory
{
    /// <summary>
    /// A single shared instance, whose members are all read-only empty strings.
    /// </summary>
    static public EmptyStoreCategory Instance { get; } = new();
    public string Id => string.Empty;
    public string Name => string.Empty;
    public string Description => string.Empty;
    public string IconUrl => string.Empty;
    public string IconName => string.Empty;
}
