/*
 * Names a kind of store entry by id, name and description.
 */
namespace StorePlugin;

public interface IStoreEntryType
{
    string Id { get; }
    string Name { get; }
    string Description { get; }
}
