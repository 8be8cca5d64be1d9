/*
 * Stops an action whose model binding failed and answers with status 400, carrying the whole
 * ModelStateDictionary as the envelope's data.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Valmedex.Corelib.Abstractions;
using Valmedex.Corelib.Models;

namespace Valmedex.Corelib.Filters;

public class ModelStateValidatorAttribute : ActionFilterAttribute
{
    public ModelStateValidatorAttribute() { }

    public override void OnActionExecuting(ActionExecutingContext context)
    {

        if (!context.ModelState.IsValid)
        {
            // Setting Result here skips the action. A JsonResult is not an ObjectResult, so
            // ApiResultFilterAttribute leaves this response as it is.
            context.Result = new JsonResult(new ApiResult<ModelStateDictionary>(false, ApiResultStatusCode.BadRequest, context.ModelState))
                                               { StatusCode = StatusCodes.Status400BadRequest };
        }
        base.OnActionExecuting(context);
    }
}
