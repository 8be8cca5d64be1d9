/*
 * Pages an IQueryable. It first counts the whole query, then fetches one page, so each call runs
 * two queries.
 */
using Microsoft.EntityFrameworkCore;
using Valmedex.Corelib.Helpers;

namespace Valmedex.Corelib.Utilities
{
    public class PagginationHelper
    {
        public static async Task<PagedList<TSource>> CreatePagedListAsync<TSource>(IQueryable<TSource> source, int pageNumber, int pageSize, CancellationToken cancellationToken = default)
        {
            var count = await source.CountAsync(cancellationToken);
            // pageNumber is 1-based, so page 3 with size 20 skips 40 rows and takes the next 20.
            return new PagedList<TSource>(await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync(cancellationToken), count, pageNumber, pageSize);
        }
        public static PagedList<TSource> CreatePagedList<TSource>(IQueryable<TSource> source, int pageNumber, int pageSize)
        {
            var count = source.Count();
            return new PagedList<TSource>(source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToList(), count, pageNumber, pageSize);
        }
    }
}
