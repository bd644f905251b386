/*
 * Declares the Hangar store's display details and capability flags; its HTTP client keeps the base
 * settings with no extra headers.
 */
using ModuleShared;

namespace StorePlugin.Stores;

internal partial class PaperHangarStore : StoreBase
{
    /// <summary>
    /// Adds nothing to the base constructor, so requests go out on the shared 30-second client
    /// without a user agent or key.
    /// </summary>
    public PaperHangarStore(IApplicationWrapper app, IRunningTasksManager tasks, IDataStoreProvider datastore) : base(app, tasks, datastore)
    {
    }

    public override string Name => "Hangar";
    public override string Description => "Hangar allows you to find and download the best Paper plugins, Velocity plugins or Waterfall plugins for your Minecraft server";
    public override string LogoUrl => "https://hangar.papermc.io/_nuxt/hangar-logo.DNKyJEtq.svg";
    public override string BrandColor1 => "#3371ed";
    public override string BrandColor2 => "#000";
    public override string BrandColor3 => "#fff";
    public override bool CanInstall => true;
    public override bool CanUninstall => true;
    public override bool CanUpdate => true;
    /// <summary>
    /// Unlike CurseForge and Modrinth, this store reports enable and disable as supported.
    /// </summary>
    public override bool CanEnableDisable => true;
}
