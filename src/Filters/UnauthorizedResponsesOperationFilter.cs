/*
 * Adds Swagger security metadata to operations that require authorization. Anonymous markers, as
 * filter or attribute, take precedence and leave the operation unchanged. Otherwise an operation
 * with an authorize filter or attribute gets a security requirement for the configured scheme,
 * plus 401 and 403 responses when enabled.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Valmedex.Corelib.Filters;

public class UnauthorizedResponsesOperationFilter : IOperationFilter
{
    private readonly bool includeUnauthorizedAndForbiddenResponses;
    private readonly string schemeName;

    public UnauthorizedResponsesOperationFilter(
        bool includeUnauthorizedAndForbiddenResponses, string schemeName = "Bearer")
    {
        this.includeUnauthorizedAndForbiddenResponses = includeUnauthorizedAndForbiddenResponses;
        // schemeName must match a security scheme defined in the Swagger document, since the
        // requirement refers to it by that name.
        this.schemeName = schemeName;
    }

    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        var actionMetadata = context.ApiDescription.ActionDescriptor.FilterDescriptors;
        var endpointData = context.ApiDescription.ActionDescriptor.EndpointMetadata;
        var hasAnonymousFilter = actionMetadata.Any(p => p.Filter is AllowAnonymousFilter);
        var hasMethodAnonymousFilter = endpointData.Any(p => p is AllowAnonymousAttribute);
        if (hasAnonymousFilter || hasMethodAnonymousFilter) return;

        var hasAuthorizeFilter = actionMetadata.Any(p => p.Filter is AuthorizeFilter);
        var hasMethodAuthorize = endpointData.Any(p => p is AuthorizeAttribute);
        if (!hasAuthorizeFilter && !hasMethodAuthorize) return;

        if (includeUnauthorizedAndForbiddenResponses)
        {
            // TryAdd keeps any 401 or 403 response the operation already documents.
            operation.Responses.TryAdd("401", new OpenApiResponse { Description = "Unauthorized" });
            operation.Responses.TryAdd("403", new OpenApiResponse { Description = "Forbidden" });
        }

        var oAuthScheme = new OpenApiSecuritySchemeReference(schemeName, context.Document);
        operation.Security ??= [];
        // The empty list means no scopes are required for the scheme.
        operation.Security.Add(new OpenApiSecurityRequirement { [oAuthScheme] = [] });
    }
}
