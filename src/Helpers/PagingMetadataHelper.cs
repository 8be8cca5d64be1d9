/*
 * Builds paging metadata for a response from a PagedList, including absolute links to neighbouring
 * pages. The links come from IUrlHelper.Link, which treats actionName as a route name and puts
 * pageNumber and pageSize into that route.
 */
using System.Text.Json;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Helpers
{
    public class PagingMetadataHelper
    {
        private readonly Microsoft.AspNetCore.Mvc.IUrlHelper urlHelper;

        public PagingMetadataHelper(Microsoft.AspNetCore.Mvc.IUrlHelper urlHelper)
        {
            this.urlHelper = urlHelper;
        }
        /// <summary>
        /// Each link is derived from the requested PageNumber, shifted by one for the previous or
        /// next page. PageSize is copied unchanged.
        /// </summary>
        protected string CreateResourceUri(string actionName, PaginationParameters ResourceParams, ResourceUriType type)
        {
            switch (type)
            {
                case ResourceUriType.PreviousPage:
                    return urlHelper.Link(actionName,
                        new
                        {
                            pageNumber = ResourceParams.PageNumber - 1,
                            pageSize = ResourceParams.PageSize,
                        });

                case ResourceUriType.NextPage:
                    return urlHelper.Link(actionName,
                        new
                        {
                            pageNumber = ResourceParams.PageNumber + 1,
                            pageSize = ResourceParams.PageSize,
                        });
                default:
                    return urlHelper.Link(actionName,
                        new
                        {
                            pageNumber = ResourceParams.PageNumber,
                            pageSize = ResourceParams.PageSize,
                        });
            }
        }

        /// <summary>
        /// Page counts come from pagedList, but link page numbers come from parameters. The two
        /// must describe the same page, or the links will point past the real range.
        /// </summary>
        public PaginationMetadata GetPagingMetadata<T>(PagedList<T> pagedList, string actionName, PaginationParameters parameters)
        {

            // A link is built only when that neighbour exists. For example, on page 2 of 5 the
            // previous link uses pageNumber 1 and the next link uses 3, while on page 1 the
            // previous link stays null.
            string? prevLink = pagedList.HasPrevious ? CreateResourceUri(actionName, parameters, ResourceUriType.PreviousPage) : null;
            string? nextLink = pagedList.HasNext ? CreateResourceUri(actionName, parameters, ResourceUriType.NextPage) : null;

            return new PaginationMetadata
            {
                TotalCount = pagedList.TotalCount,
                PageSize = pagedList.PageSize,
                CurrentPage = pagedList.CurrentPage,
                TotalPages = pagedList.TotalPages,
                PreviousePageLink = prevLink!,
                NextPageLink = nextLink!
            };
        }
    }
}
