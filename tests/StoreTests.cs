using ModuleShared;

using Newtonsoft.Json.Linq;

namespace StorePlugin.Tests;

public class StoreTests
{
    [Fact]
    public async Task Lists_the_Minecraft_stores_and_refuses_an_unknown_one()
    {
        var host = Fixture.Host();

        var stores = await host.Call("GetAvailableStores");

        Assert.Equal(["SpigetStore", "ModrinthStore", "PaperHangarStore", "CurseForgeStore"], stores.Select(s => (string)s["Id"]));
        // An unknown store id surfaces as a KeyNotFoundException from Invoke, not as a failed
        // result.
        await Assert.ThrowsAsync<KeyNotFoundException>(() => host.Invoke("GetStoreCategories", "NoSuchStore"));
    }

    [Theory]
    [InlineData("SpigetStore", "__POPULAR__ __INSTALLED__ 2 4 14 15")]
    [InlineData("ModrinthStore", "adventure utility economy")]
    [InlineData("PaperHangarStore", "admin_tools chat dev_tools economy gameplay games protection role_playing world_management misc")]
    [InlineData("CurseForgeStore", "406 423 123 124")]
    public async Task Lists_a_stores_categories(string store, string ids)
    {
        var categories = await Fixture.Host().Call("GetStoreCategories", store);

        Assert.Equal(ids.Split(' '), categories.Select(c => (string)c["Id"]));
        Assert.All(categories, c => Assert.NotEmpty((string)c["Name"]));
    }

    [Theory]
    [InlineData("SpigetStore", "14", 3, "chat", 3)]
    [InlineData("ModrinthStore", "utility", 2, "quest", 1)]
    [InlineData("PaperHangarStore", "admin_tools", 2, "shop", 1)]
    [InlineData("CurseForgeStore", "124", 2, "chat", 2)]
    public async Task Pages_through_a_category_and_searches_by_name(string store, string category, int total, string query, int found)
    {
        var host = Fixture.Host();

        var first = await host.Call("GetStoreEntriesForCategory", store, category, "0", "1");
        var second = await host.Call("GetStoreEntriesForCategory", store, category, "1", "1");
        var hits = await host.Call("SearchStore", store, query);
        var none = await host.Call("SearchStore", store, "zzz");

        // With a page size of one, TotalPages equals the total, and page 0 has a next page.
        Assert.Equal((total, 0, 1, total, true), ((int)first["TotalCount"], (int)first["PageIndex"], (int)first["PageSize"], (int)first["TotalPages"], (bool)first["HasNextPage"]));
        Assert.Equal((1, true), ((int)second["PageIndex"], (bool)second["HasPreviousPage"]));
        Assert.NotEqual((string)first["Records"][0]["Id"], (string)second["Records"][0]["Id"]);
        Assert.All(first["Records"].Concat(second["Records"]), e => Assert.Contains(category, e["Categories"].Values<string>()));
        Assert.Equal(found, hits["Records"].Count());
        Assert.All(hits["Records"], e => Assert.Contains(query, (string)e["Name"], StringComparison.OrdinalIgnoreCase));
        Assert.Equal(0, (int)none["TotalCount"]);
        Assert.Empty(none["Records"]);
    }

    [Theory]
    [InlineData("SpigetStore", "1001", "ChatGuard", "plugins/1001.jar", "000003e9-0000-4000-8000-00000000000b")]
    [InlineData("SpigetStore", "1004", "BackupKit", "plugins/BackupKit.jar", "000003ec-0000-4000-8000-000000000029")]
    [InlineData("ModrinthStore", "AbCd1234", "Questline", "mods/questline-1.2.0.jar", "1.2.0")]
    [InlineData("ModrinthStore", "MnOp3456", "ChestShops", "plugins/chestshops-2.5.0.jar", "2.5.0")]
    [InlineData("PaperHangarStore", "AdminPanel", "AdminPanel", "plugins/AdminPanel-2.3.0.jar", "2.3.0")]
    [InlineData("CurseForgeStore", "2001", "Biomes", "mods/BiomesGalore-2.0.0.jar", "2.0.0")]
    [InlineData("CurseForgeStore", "2004", "Admin", "plugins/AdminToolkit-3.0.2.jar", "3.0.2")]
    public async Task Installs_an_entry_into_the_server_folder(string store, string id, string name, string file, string version)
    {
        var host = Fixture.Host();

        var task = (RunningTask)await host.Invoke("InstallStoreEntry", store, id);
        // The name argument is a search term, so Biomes finds Biomes Galore.
        var entry = (await host.Call("SearchStore", store, name))["Records"].Single(e => (string)e["Id"] == id);
        var recorded = new SqliteDataStore(Path.Combine(host.App.BaseDirectory, "store.db")).Table<InstalledItem>().Single(i => i.EntryId == id);

        Assert.Equal((TaskState.Finished, ""), (task.State, task.Message));
        Assert.True(File.Exists(Path.Combine(host.App.BaseDirectory, file)), file);
        Assert.Equal((true, version), ((bool)entry["IsInstalled"], (string)entry["InstalledVersion"]));
        // Each recorded path needs only to be a suffix of the expected relative path.
        Assert.Contains(recorded.EntryInstalledFiles, f => file.EndsWith(f));
    }

    [Theory]
    [InlineData("SpigetStore", "9999", "No such entry with id 9999")]
    [InlineData("ModrinthStore", "nope", "No such entry with id nope")]
    [InlineData("PaperHangarStore", "nope", "No such entry with id nope")]
    [InlineData("CurseForgeStore", "2003", "No download URL for entry Atlas Map")]
    public async Task An_install_that_cannot_be_done_ends_failed_and_writes_nothing(string store, string id, string reason)
    {
        var host = Fixture.Host();

        var task = (RunningTask)await host.Invoke("InstallStoreEntry", store, id);

        Assert.Equal((TaskState.Failed, reason), (task.State, task.Message));
        Assert.Equal(["store.db"], Directory.EnumerateFileSystemEntries(host.App.BaseDirectory).Select(Path.GetFileName));
    }

    [Fact]
    public async Task SpiGet_lists_popular_and_installed_plugins_and_a_reinstall_updates_one_record()
    {
        var host = Fixture.Host();
        await host.Invoke("InstallStoreEntry", "SpigetStore", "1001");
        await host.Invoke("InstallStoreEntry", "SpigetStore", "1005");

        var reinstall = (RunningTask)await host.Invoke("InstallStoreEntry", "SpigetStore", "1001");
        var installed = await host.Call("GetStoreEntriesForCategory", "SpigetStore", "__INSTALLED__");
        // Page 1 of size 3, taken from the downloads 15000, 9100, 5200, 3000, 2600, 800 and 450,
        // skips the top three.
        var popular = await host.Call("GetStoreEntriesForCategory", "SpigetStore", "__POPULAR__", "1", "3");

        Assert.StartsWith("Updating ChatGuard to ", reinstall.Name);
        // The reinstall of 1001 must not add a second record.
        Assert.Equal(["1001", "1005"], installed["Records"].Select(e => (string)e["Id"]).Order());
        Assert.Equal([3000, 2600, 800], popular["Records"].Select(e => (int)e["DownloadCount"]));
    }
}
