/*
 * Defines a store whose behavior comes entirely from StoreBase, adding no members.
 */
using ModuleShared;
using System.Net.Http.Json;

namespace StorePlugin.Stores
{
    class SteamWorkshopStore : StoreBase
    {
        /// <summary>
        /// Hands both services unchanged to the StoreBase constructor.
        /// </summary>
        public SteamWorkshopStore(IApplicationWrapper app, IRunningTasksManager tasks) : base(app, tasks)
        {
        }
    }
}
