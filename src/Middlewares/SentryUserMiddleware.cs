/*
 * ASP.NET Core middleware that sets the Sentry scope's user before passing the request on. A
 * request whose identity yields a user id gets that id plus details drawn from its claims. Any
 * other request gets a request fingerprint as its id. Both cases record the request's trace
 * identifier.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Valmedex.Corelib.Extensions;
using Sentry;

namespace Valmedex.Corelib.Middlewares
{
    public class SentryUserMiddleware
    {
        private readonly RequestDelegate _next;

        public SentryUserMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            // A null user or identity gives a null id, which leads to the anonymous branch.
            long? userId = context.User?.Identity?.GetUserId();

            if (userId != null)
            {
                // Values go into Other as strings: "N/A" fills in when the authentication type or
                // the package claim is missing, and roles are joined with commas, empty when there
                // are none.
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = new SentryUser
                    {
                        Id = userId.ToString(),
                        Other = new Dictionary<string, string>
                        {
                            {"IsAuthenticated",  context.User?.Identity?.IsAuthenticated??false ? "true":"false"},
                            {"AuthenticationType",  context?.User?.Identity?.AuthenticationType?.ToString()??"N/A"},
                            {"UserPackageId",  context?.User?.Claims.FirstOrDefault(i => i.Type == "package")?.Value??"N/A"},
                            {"Roles",  string.Join(",",context?.User?.GetRoles()??new List<string>())},
                            {"RequestId", context.TraceIdentifier },
                        }
                    };
                });
            }
            else
            {
                SentrySdk.ConfigureScope(scope =>
                {
                    scope.User = new SentryUser
                    {
                        Id = context.Request.GetFingerPrint(),
                        Other = new Dictionary<string, string>
                        {
                            {"IsAuthenticated", "false" },
                            { "RequestId", context.TraceIdentifier }

                        }
                    };
                });

            }

            // The user is set before the rest of the pipeline runs, so events captured downstream
            // carry it.
            await _next.Invoke(context);
        }
    }
}
