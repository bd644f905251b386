using Example;

using Newtonsoft.Json.Linq;

namespace StorePlugin.Tests;

/// <summary>
/// Starts the store stand-in once, on a free loopback port, and points the stores at it before any
/// store type is loaded; each host gets an instance folder of its own.
/// </summary>
internal static class Fixture
{
    private static readonly Lazy<string> Server = new(() =>
    {
        var url = StoreServer.StoreServer.Start("http://127.0.0.1:0").Urls.First();
        Environment.SetEnvironmentVariable("SPIGET_API_URL", url + "/spiget/v2/");
        Environment.SetEnvironmentVariable("MODRINTH_API_URL", url + "/modrinth/v2/");
        Environment.SetEnvironmentVariable("HANGAR_API_URL", url + "/hangar/api/v1/");
        Environment.SetEnvironmentVariable("CURSEFORGE_API_URL", url + "/curseforge/v1/");
        Environment.SetEnvironmentVariable("CURSEFORGE_API_KEY", "test-key");
        return url;
    });

    public static PluginHost Host(string settingsJson = null)
    {
        _ = Server.Value;
        var folder = Directory.CreateTempSubdirectory("store-plugin-").FullName;
        if (settingsJson is not null)
        {
            File.WriteAllText(Path.Combine(folder, "Settings.json"), settingsJson);
        }
        return new PluginHost(folder);
    }

    /// <summary>The method's result as the JSON API gives it.</summary>
    public static async Task<JToken> Call(this PluginHost host, string method, params string[] args)
    {
        return JToken.FromObject(await host.Invoke(method, args));
    }
}
