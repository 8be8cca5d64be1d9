/*
 * Holds one page of items together with the paging figures supplied by the caller. Nothing here
 * computes or checks those figures, so PagesCount and TotalCount are stored as given.
 */
namespace Valmedex.Corelib.Formatter;

public class PagedList<T>
{
    public IEnumerable<T> Items { get; }
    public int TotalCount { get; }
    public int Page { get; set; }
    public int PageSize { get; set; }
    public int PagesCount { get; set; }

    public PagedList(IEnumerable<T> items, int totalCount, int page, int pageSize, int pageCount)
    {
        Items = items;
        TotalCount = totalCount;

        Page = page;
        PageSize = pageSize;
        PagesCount = pageCount;
    }

    public static PagedList<T> Create(List<T> source, int totalCount, int page, int pageSize, int pageCount)
    {
        return new PagedList<T>(source, totalCount, page, pageSize, pageCount);
    }
}
