/*
 * Reads user data from the claims on an identity: the first value of a claim type, a user id
 * parsed from the name identifier claim, the name claim, and every role claim of a principal. An
 * identity that is not a ClaimsIdentity gives null for claim lookups.
 */
using System.Security.Claims;
using System.Security.Principal;

namespace Valmedex.Corelib.Extensions;

public static class IdentityExtensions
{
    public static string FindFirstValue(this ClaimsIdentity identity, string claimType)
    {
        return identity?.FindFirst(claimType)?.Value;
    }

    public static string FindFirstValue(this IIdentity identity, string claimType)
    {
        return identity is ClaimsIdentity claimsIdentity
            ? FindFirstValue(claimsIdentity, claimType)
            : null;
    }

    public static long? GetUserId(this IIdentity identity)
    {
        // An unauthenticated identity gives null. Otherwise long.Parse throws if the name
        // identifier claim is missing or is not an integer.
        return !identity.IsAuthenticated
            ? null
            : long.Parse(identity?.FindFirstValue(ClaimTypes.NameIdentifier));
    }

    public static T GetUserId<T>(this IIdentity identity) where T : IConvertible
    {
        var userId = identity?.GetUserId();
        // The id is converted with the invariant culture, so GetUserId<int>() gives the same
        // number as the long form. When no id is found, the result is default(T).
        return userId == null ? default : (T)Convert.ChangeType(userId, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string GetUserName(this IIdentity identity)
    {
        return identity?.FindFirstValue(ClaimTypes.Name);
    }

    public static List<string> GetRoles(this ClaimsPrincipal principal)
    {
        return principal.FindAll(ClaimTypes.Role).Select(claim => claim.Value).ToList();
    }
}
