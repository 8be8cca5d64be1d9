/*
 * Declares a single method that maps an incoming HttpRequest to a ClientAddress.
 */
using Microsoft.AspNetCore.Http;

namespace Valmedex.Corelib.Security.ClientIp;
public interface IClientIpResolver
{
    ClientAddress Resolve(HttpRequest request);
}
