using System;
using System.Collections.Generic;

namespace Valmedex.Corelib.Helpers
{
    /// <summary>
    /// A list holding only the current page's items, while the paging figures describe the whole
    /// result set.
    /// </summary>
    public class PagedList<TEntity> : List<TEntity>
    {
        public int CurrentPage { get; private set; }
        public int TotalPages { get; private set; }
        public int PageSize { get; private set; }
        public long? TotalCount { get; private set; }

        public bool HasPrevious => CurrentPage > 1;
        public bool HasNext => CurrentPage < TotalPages;

        public PagedList(List<TEntity> items, int count, int pageNumber, int pageSize)
        {
            TotalCount = count;
            PageSize = pageSize;
            CurrentPage = pageNumber;
            // Rounds up so a partial last page counts. For example, a count of 45 with page size
            // 10 gives 5 pages, and HasNext is false on page 5.
            TotalPages = (int)Math.Ceiling(count / (double)pageSize);
            this.AddRange(items);
        }
    }
}
