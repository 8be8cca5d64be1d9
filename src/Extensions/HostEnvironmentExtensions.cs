/*
 * Tells whether the host runs in the "qa" environment.
 */
using Microsoft.Extensions.Hosting;

namespace Valmedex.Corelib.Extensions;

public static class HostEnvironmentExtensions
{
    public static bool IsQa(this IHostEnvironment hostEnvironment)
    {
        return hostEnvironment.IsEnvironment("qa");
    }
}
