/*
 * Sets up the store plugin. The constructor loads the settings, registers the install-record table
 * and adds the four Minecraft stores when the app is a Minecraft app. It then builds one store for
 * each active type through the Unity container. Init hands that same dictionary and the settings
 * to the web API.
 */
using ModuleShared;

using System.Collections.Generic;

using Unity;

namespace StorePlugin;

public class PluginMain : AMPPlugin
{
    private readonly Settings settings;
    private readonly Dictionary<string, StoreBase> stores = new Dictionary<string, StoreBase>();
    private readonly IUnityContainer container;

    /// <summary>
    /// Keys each store by its class name, the same string StoreBase.Id returns and
    /// InstalledItem.StoreName records; Dictionary.Add throws if the same type comes twice.
    /// </summary>
    private void InstantiateStore(Type storeType)
    {
        if (storeType is null) { return; }
        // Unity builds the store and supplies its constructor arguments; a resolved object that is
        // not a StoreBase is skipped.
        if (container.Resolve(storeType) is not StoreBase store) { return; }
        stores.Add(storeType.Name, store);
    }

    public PluginMain(IConfigSerializer config, IApplicationWrapper app, IDataStoreProvider datastore, IUnityContainer container)
    {
        settings = config.Load<Settings>();
        datastore.RegisterRecordType<InstalledItem>();

        this.container = container;

        if (app.GetType().Name == "MinecraftApp")
        {
            // AddIfNotContains keeps repeated loads from listing a store twice.
            settings.Stores.ActiveStores.AddIfNotContains(Settings.AvailableStore.Minecraft_SpiGet);
            settings.Stores.ActiveStores.AddIfNotContains(Settings.AvailableStore.Minecraft_Modrinth);
            settings.Stores.ActiveStores.AddIfNotContains(Settings.AvailableStore.Minecraft_Hangar);
            settings.Stores.ActiveStores.AddIfNotContains(Settings.AvailableStore.CurseForge);
        }

        // Runs in the constructor, so every store exists before Init passes the dictionary to
        // WebMethods.
        settings.Stores.ActiveStoreTypes.ForEach(InstantiateStore);
    }

    public override void Init(out WebMethodsBase APIMethods)
    {
        APIMethods = new WebMethods(stores, settings);
    }

    public override IEnumerable<SettingStore> SettingStores => new[] { settings };

    public override bool HasFrontendContent => true;
}
