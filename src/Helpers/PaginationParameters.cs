/*
 * Query parameters for paging. The defaults are page 1 and a page size of int.MaxValue, so a
 * request with no size gets everything on one page.
 */
namespace Valmedex.Corelib.Helpers
{
    public class PaginationParameters
    {
        private const int maxPageSize = int.MaxValue;
        public int PageNumber { get; set; } = 1;
        protected int _pageSize = int.MaxValue;
        public int PageSize
        {
            get => _pageSize; set
            {
                _pageSize = value > maxPageSize ? maxPageSize : value;
            }
        }
    }
}
