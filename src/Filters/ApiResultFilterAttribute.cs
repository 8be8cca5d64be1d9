using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Extensions;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Filters;

public class ApiResultFilterAttribute : ActionFilterAttribute
{
    public ApiResultFilterAttribute() { }
    public override void OnResultExecuting(ResultExecutingContext context)
    {
        if (context.Result is OkObjectResult objectResult)
        {

            var apiResult = new ApiResult<object>(
                isSuccess: true,
                statusCode: ApiResultStatusCode.Success,
                data: objectResult.Value,
                message: null);

            context.Result = new JsonResult(apiResult)
            {
                StatusCode = objectResult.StatusCode
            };
        }
        else if (context.Result is OkResult okResult)
        {
            var apiResult = new ApiResult(
                isSuccess: true,
                statusCode: ApiResultStatusCode.Success,
                message: ApiResultStatusCode.Success.ToDisplay()
                );

            context.Result = new JsonResult(apiResult)
            {
                StatusCode = okResult.StatusCode
            };
        }
        else if (context.Result is ObjectResult objectResult1 && objectResult1.StatusCode == 400)
        {
            string? messages = null;
            if (objectResult1.Value is ValidationProblemDetails problemDetails)
            {
                messages = string.Join(" | ",
                    problemDetails.Errors.SelectMany(p => p.Value).Distinct());
            }
            else if (objectResult1.Value is SerializableError errors)
            {
                messages = string.Join(" | ",
                    errors.SelectMany(p => (string[])p.Value).Distinct());
            }
            else if (objectResult1.Value is not null &&
                     objectResult1.Value is not ProblemDetails)
            {
                messages = objectResult1.Value.ToString();
            }

            var apiResult = new ApiResult(false, ApiResultStatusCode.BadRequest, messages);
            context.Result = new JsonResult(apiResult)
            {
                StatusCode = objectResult1.StatusCode
            };
        }
        else if (context.Result is ObjectResult objectResult2 && objectResult2.StatusCode == 404)
        {
            ApiResult apiResult;
            string? messages = null;
            if (objectResult2.Value is not null &&
                     objectResult2.Value is not ProblemDetails)
            {
                messages = objectResult2.Value.ToString();
            }
           apiResult = new ApiResult(false, ApiResultStatusCode.NotFound, messages);
            context.Result = new JsonResult(apiResult)
            {
                StatusCode = objectResult2.StatusCode
            };
        }
        else if (context.Result is ContentResult contentResult)
        {
            var apiResult = new ApiResult(
               isSuccess: true,
               statusCode: ApiResultStatusCode.Success,
               message: contentResult.Content);

            context.Result = new JsonResult(apiResult)
            {
                StatusCode = contentResult.StatusCode
            };
        }

        base.OnResultExecuting(context);
    }
}
