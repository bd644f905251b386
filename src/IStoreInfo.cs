namespace StorePlugin;

/// <summary>
/// What a store shows of itself through the API.
/// </summary>
public interface IStoreInfo
{
    string Id { get; }
    string Name { get; }
    string Description { get; }
    string LogoUrl { get; }
    string BrandColor1 { get; }
    string BrandColor2 { get; }
    string BrandColor3 { get; }
    bool CanInstall { get; }
    bool CanUninstall { get; }
    bool CanUpdate { get; }
    bool CanEnableDisable { get; }
    bool HasPaidEntries { get; }
}
