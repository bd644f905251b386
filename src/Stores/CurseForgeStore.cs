/*
 * Declares the CurseForge store's display details and capability flags, and sets up its HTTP
 * client to send an API key read from the environment.
 */
using ModuleShared;

namespace StorePlugin.Stores;

internal partial class CurseForgeStore : StoreBase
{
    /// <summary>
    /// The key is read once, at construction, so a changed CURSEFORGE_API_KEY takes effect only for
    /// store instances created afterwards. The header goes on this store's own client, so every
    /// request it makes carries it.
    /// </summary>
    public CurseForgeStore(IApplicationWrapper app, IRunningTasksManager tasks, IDataStoreProvider datastore) : base(app, tasks, datastore)
    {
        // The service answers only requests that carry an API key.
        HttpClient.DefaultRequestHeaders.Add("x-api-key", Environment.GetEnvironmentVariable("CURSEFORGE_API_KEY") ?? string.Empty);
    }

    public override string Name => "CurseForge";
    public override string Description => "A popular platform for Minecraft mods, addons, and resource packs.";
    public override string LogoUrl => "https://media.forgecdn.net/carousel-logo-images/carousel-logo_c6566bfa-b928-4129-9763-5e390a892524.webp";
    public override string BrandColor1 => "#f16436";
    public override string BrandColor2 => "#000";
    public override string BrandColor3 => "#fff";
    public override bool CanInstall => true;
    public override bool CanUninstall => true;
    public override bool CanUpdate => true;
    public override bool CanEnableDisable => false;
}
