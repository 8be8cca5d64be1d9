/*
 * Abstract base for versioned API controllers, routed under api/v{version}/controller-name, that
 * wraps plain values into StandardResponseModel<object> envelopes.
 */
using Microsoft.AspNetCore.Mvc;
using Valmedex.Corelib.Helpers;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Abstractions;
[Route("api/v{version:apiVersion}/[Controller]")]
[ApiController]
    public abstract class BaseController:ControllerBase
    {
        protected readonly PagingMetadataHelper pagingMetadataHelper;

        protected BaseController(PagingMetadataHelper pagingMetadataHelper) => this.pagingMetadataHelper = pagingMetadataHelper;
        /// <summary>
        /// This constructor leaves pagingMetadataHelper null, so a derived controller that pages
        /// results must use the other constructor.
        /// </summary>
        protected BaseController() { }

        protected StandardResponseModel<object> FillOutPutResult(
            bool isSuccess,
            string message,
            string error,
            string description,
            object value
        )
        {
            return new StandardResponseModel<object> { IsSuccess = isSuccess, Message = message,Error=error, Description = description, Value = value };
        }
    }
