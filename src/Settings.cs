using ModuleShared;

using System.Collections.Generic;
using System.ComponentModel;

namespace StorePlugin;

[Description("Store")]
public class Settings : SettingStore
{
    public enum AvailableStore
    {
        None,
        // Game: Minecraft - java and bedrock (Minecraft native API support, if provers exist)
        Minecraft_SpiGet,
        Minecraft_Modrinth,
        Minecraft_Hangar,

        // Cross Platform (some support may be native, others may need private rights or to manual download)
        CurseForge,
    }

    public class StoreSettings : SettingSectionStore
    {
        /// <summary>
        /// Off unless set.
        /// </summary>
        public bool ShutdownAppBeforeInstall = false;
        public List<AvailableStore> ActiveStores = new List<AvailableStore>();
        /// <summary>
        /// Evaluated lazily. None, or any value without a case here, is passed over. A new
        /// AvailableStore member needs a matching case.
        /// </summary>
        internal IEnumerable<Type> ActiveStoreTypes => ActiveStores.Select(
            store => store switch
            {
                AvailableStore.Minecraft_SpiGet => typeof(Stores.SpigetStore),
                AvailableStore.Minecraft_Modrinth => typeof(Stores.ModrinthStore),
                AvailableStore.Minecraft_Hangar => typeof(Stores.PaperHangarStore),
                AvailableStore.CurseForge => typeof(Stores.CurseForgeStore),

                _ => null
            }).Where(type => type is not null);
    }
    public StoreSettings Stores = new StoreSettings();
}
