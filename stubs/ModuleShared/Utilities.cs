// Stand-in for the helpers of AMP's SDK (ModuleShared): a timed in-memory cache, and file download
// and zip extraction that report their progress on a RunningTask. Only what src/ calls.
using System.Collections.Concurrent;
using System.IO.Compression;

namespace ModuleShared;

public class InMemoryCache<TKey, TValue> where TKey : notnull
{
    private readonly ConcurrentDictionary<TKey, (TValue Value, DateTime Expires)> entries = new();
    private readonly TimeSpan lifetime;

    public InMemoryCache(TimeSpan lifetime)
    {
        this.lifetime = lifetime;
    }

    public TValue this[TKey key]
    {
        set => entries[key] = (value, DateTime.UtcNow + lifetime);
    }

    public bool TryGetValue(TKey key, out TValue value)
    {
        if (entries.TryGetValue(key, out var entry) && entry.Expires > DateTime.UtcNow)
        {
            value = entry.Value;
            return true;
        }
        entries.TryRemove(key, out _);
        value = default;
        return false;
    }
}

public static class Utilities
{
    private static readonly HttpClient Client = new();

    /// <returns>false when the download fails and throwOnError is off; no partial file is left.</returns>
    public static async Task<bool> DownloadFileWithProgressAsync(string url, string path, RunningTask task, bool throwOnError, string userAgent)
    {
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.UserAgent.ParseAdd(userAgent);
            using var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            var total = response.Content.Headers.ContentLength ?? 0;
            await using var source = await response.Content.ReadAsStreamAsync();
            await using var target = File.Create(path);
            var buffer = new byte[81920];
            long done = 0;
            int read;
            while ((read = await source.ReadAsync(buffer)) > 0)
            {
                await target.WriteAsync(buffer.AsMemory(0, read));
                done += read;
                if (task is not null && total > 0)
                {
                    task.ProgressPercent = (int)(done * 100 / total);
                }
            }
            return true;
        }
        catch (Exception) when (!throwOnError)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return false;
        }
    }

    /// <summary>
    /// Extracts the entries that the filter accepts (all where it is null) into destination, or into
    /// its subDirectory where one is named.
    /// </summary>
    public static Task ExtractZipArchiveAsync(string archivePath, string destination, RunningTask task, Func<string, bool> filter, string subDirectory, bool overwrite)
    {
        return Task.Run(() =>
        {
            var root = Path.GetFullPath(Path.Combine(destination, subDirectory ?? string.Empty));
            using var archive = ZipFile.OpenRead(archivePath);
            var entries = archive.Entries.Where(e => filter?.Invoke(e.FullName) ?? true).ToList();
            for (var i = 0; i < entries.Count; i++)
            {
                var target = Path.Combine(root, entries[i].FullName);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (entries[i].Name.Length > 0)
                {
                    entries[i].ExtractToFile(target, overwrite);
                }
                if (task is not null)
                {
                    task.ProgressPercent = (i + 1) * 100 / entries.Count;
                }
            }
        });
    }
}
