using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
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
            var badRequestObjectResult = new JsonResult(new ApiResult<Microsoft.AspNetCore.Mvc.ModelBinding.ModelStateDictionary>(false, ApiResultStatusCode.BadRequest, context.ModelState))
                                               { StatusCode = 400};

            context.Result = badRequestObjectResult;
        }
        base.OnActionExecuting(context);
    }
}
