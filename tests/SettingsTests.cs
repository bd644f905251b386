/*
 * Checks two settings that a host reads from its Settings.json. None entries in ActiveStores are
 * skipped, and an install stops the application only when ShutdownAppBeforeInstall is true.
 */
using ModuleShared;

namespace StorePlugin.Tests;

public class SettingsTests
{
    [Fact]
    public async Task A_None_in_the_active_stores_is_passed_over()
    {
        var host = Fixture.Host("""{ "Stores": { "ActiveStores": ["None", "Minecraft_SpiGet"] } }""");

        var stores = await host.Call("GetAvailableStores");

        // Four is also the count StoreTests expects from a host with no settings at all.
        Assert.Equal(4, stores.Count());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task An_install_stops_the_application_only_when_set_to(bool shutdown)
    {
        var host = Fixture.Host($$"""{ "Stores": { "ShutdownAppBeforeInstall": {{shutdown.ToString().ToLowerInvariant()}} } }""");

        var task = (RunningTask)await host.Invoke("InstallStoreEntry", "SpigetStore", "1002");

        Assert.Equal(TaskState.Finished, task.State);
        Assert.Equal(shutdown, host.App.WasStopped);
    }
}
