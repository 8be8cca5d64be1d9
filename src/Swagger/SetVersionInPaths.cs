/*
 * Rewrites every Swagger path from its api/v{version}/ template to the document's version and
 * serves it under the /api/ base.
 */
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Valmedex.Corelib.Swagger
{
    public class SetVersionInPaths : IDocumentFilter
    {
        public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
        {
            var newPaths = new OpenApiPaths();
            foreach (var path in swaggerDoc.Paths)
            {
                (((OpenApiPathItem)path.Value).Servers ??= []).Add(new OpenApiServer { Url = "/api/" });
                // For example, "/api/v{version}/users" in a "v1" document becomes "/v1/users".
                newPaths.Add(
                    path.Key.Replace("api/v{version}/", swaggerDoc.Info.Version + "/"),
                    path.Value
                );
            }
            // The whole collection is rebuilt because the keys change.
            swaggerDoc.Paths = newPaths;
        }
    }
}
