/*
 * Defines a store that adds nothing beyond what StoreBase supplies.
 */
using ModuleShared;
using System.Net.Http.Json;

namespace StorePlugin.Stores
{
    class ThunderstoreStore : StoreBase
    {
        /// <summary>
        /// Forwards the application wrapper and task manager directly to StoreBase.
        /// </summary>
        public ThunderstoreStore(IApplicationWrapper app, IRunningTasksManager tasks) : base(app, tasks)
        {
        }
    }
}
