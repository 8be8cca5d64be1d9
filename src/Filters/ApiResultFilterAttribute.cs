/*
 * Rewrites an action's outcome, just before it is written, into a JsonResult that carries an
 * ApiResult envelope and keeps the original HTTP status code. OnResultExecuting tests the result
 * against five shapes in order: 200 with a value, 200 without one, an object result with status
 * 400, one with status 404, and plain content. Any other result passes through unchanged. Failure
 * envelopes carry a message taken from the result's value. Success envelopes carry the value, or
 * the content as the message.
 */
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
        // OkObjectResult is itself an ObjectResult, so this test has to come before the 400 and
        // 404 branches. Its value becomes the envelope's data, with no message.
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
        else if (context.Result is ObjectResult badRequestResult && badRequestResult.StatusCode == StatusCodes.Status400BadRequest)
        {
            string? messages = null;
            // Every field's messages are flattened into one string with duplicates dropped, so
            // errors Name=[Required] and Email=[Required, Invalid] give "Required | Invalid".
            if (badRequestResult.Value is ValidationProblemDetails problemDetails)
            {
                messages = string.Join(" | ",
                    problemDetails.Errors.SelectMany(p => p.Value).Distinct());
            }
            else if (badRequestResult.Value is SerializableError errors)
            {
                messages = string.Join(" | ",
                    errors.SelectMany(p => (string[])p.Value).Distinct());
            }
            else if (badRequestResult.Value is not null &&
                     badRequestResult.Value is not ProblemDetails)
            {
                // Any other non-null value except a ProblemDetails is turned into its string form.
                // A bare ProblemDetails or a null value leaves the message null.
                messages = badRequestResult.Value.ToString();
            }

            var apiResult = new ApiResult(false, ApiResultStatusCode.BadRequest, messages);
            context.Result = new JsonResult(apiResult)
            {
                StatusCode = badRequestResult.StatusCode
            };
        }
        else if (context.Result is ObjectResult notFoundResult && notFoundResult.StatusCode == StatusCodes.Status404NotFound)
        {
            string? messages = null;
            if (notFoundResult.Value is not null &&
                     notFoundResult.Value is not ProblemDetails)
            {
                messages = notFoundResult.Value.ToString();
            }
            var apiResult = new ApiResult(false, ApiResultStatusCode.NotFound, messages);
            context.Result = new JsonResult(apiResult)
            {
                StatusCode = notFoundResult.StatusCode
            };
        }
        else if (context.Result is ContentResult contentResult)
        {
            // Content results count as success whatever their status code, and the text travels as
            // the message rather than as data.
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
