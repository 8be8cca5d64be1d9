/*
 * Swagger operation filter that drops the route parameter named "version" from each operation.
 */
using Microsoft.OpenApi;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Valmedex.Corelib.Swagger
{
    public class RemoveVersionParameters : IOperationFilter
    {
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // Remove the version parameter
            var versionParameter = operation.Parameters.SingleOrDefault(p => p.Name == "version");
            // SingleOrDefault throws if an operation has more than one parameter with that name.
            if (versionParameter is not null)
            {
                operation.Parameters.Remove(versionParameter);
            }
        }
    }
}
