// A small local replacement, on this machine, for the web APIs of the four stores (SpiGet, Modrinth,
// Hangar, CurseForge), each under its own path; it computes its answers from the small data set
// that each part holds. shared/store-apis.md gives the shapes.
using System.IO.Compression;
using System.Text;

namespace StoreServer;

public static partial class StoreServer
{
    /// <summary>
    /// Starts the server on the URL (port 0 takes a free one) and returns it running.
    /// </summary>
    public static WebApplication Start(string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        app.Urls.Add(url);
        MapSpiget(app.MapGroup("/spiget/v2"));
        MapModrinth(app.MapGroup("/modrinth/v2"));
        MapHangar(app.MapGroup("/hangar/api/v1"));
        MapCurseForge(app);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }

    /// <summary>
    /// A jar (a zip archive) whose plugin.yml names the entry and its version.
    /// </summary>
    static byte[] Jar(string name, string version)
    {
        return Zip(("plugin.yml", $"name: {name}\nversion: {version}\nmain: stub.{name.Replace(" ", "")}\n"));
    }

    static byte[] Zip(params (string Name, object Content)[] files)
    {
        var stream = new MemoryStream();
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            foreach (var (name, content) in files)
            {
                using var entry = zip.CreateEntry(name).Open();
                entry.Write(content as byte[] ?? Encoding.UTF8.GetBytes((string)content));
            }
        }
        return stream.ToArray();
    }

    static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}";

    static bool Has(string text, string term) => text.Contains(term ?? string.Empty, StringComparison.OrdinalIgnoreCase);
}
