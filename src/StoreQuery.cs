/*
 * One page of store entries with zero-based paging figures, plus a shared entry-type placeholder
 * whose fields are all empty strings.
 */
using ModuleShared;

using System.Collections.Generic;
using System.Linq;

namespace StorePlugin;
internal class PagedStoreRecords
{
    #region Static Members

    /// <summary>
    /// Null or empty input gives the shared Empty. Otherwise everything forms page 0 with the page
    /// size equal to the count. Any and Count each walk the sequence, and the callers here pass
    /// lists.
    /// </summary>
    public static PagedStoreRecords From(IEnumerable<IStoreEntry> records)
    {
        if (records is null || !records.Any())
        {
            return PagedStoreRecords.Empty;
        }

        return new PagedStoreRecords(records.Count(), 0, records.Count(), records);
    }
    public static PagedStoreRecords Empty { get; } = new PagedStoreRecords(0, 0, 0, Array.Empty<IStoreEntry>());

    #endregion Static Members

    public PagedStoreRecords(int totalCount, int pageIndex, int pageSize, IEnumerable<IStoreEntry> records)
    {
        TotalCount = totalCount;
        PageIndex = pageIndex;
        PageSize = pageSize;
        Records = records;
    }

    public int TotalCount { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    /// <summary>
    /// For example, 120 entries at 50 per page give ceil(2.4) = 3 pages, and a page size of 0 gives
    /// 0 pages.
    /// </summary>
    public int TotalPages => PageSize > 0 ? (int)Math.Ceiling((double)TotalCount / PageSize) : 0;
    /// <summary>
    /// Pages are zero-based: with 3 pages, indexes 0 and 1 have a next page and index 2 does not.
    /// </summary>
    public bool HasNextPage => PageIndex < TotalPages - 1;
    public bool HasPreviousPage => PageIndex > 0;
    public IEnumerable<IStoreEntry> Records { get; set; }
}

public class EmptyStoreEntryType : IStoreEntryType
{
    static public EmptyStoreEntryType Instance { get; } = new();
    public string Id => string.Empty;
    public string Name => string.Empty;
    public string Description => string.Empty;
}
