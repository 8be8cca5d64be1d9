using Valmedex.Corelib.Enums;
using Valmedex.Corelib.RateLimit.Contracts;
using Valmedex.Corelib.RateLimit.Models;

namespace Valmedex.Corelib.RateLimit.Services;

/// <summary>
/// Сервис для генерации уникальных ключей для rate limiting
/// </summary>
public class RateLimitKeyGenerator : IRateLimitKeyGenerator
{
    /// <summary>
    /// Генерирует ключ для rate limiting на основе типа клиента и эндпоинта
    /// </summary>
    /// <param name="clientIdentifier">Идентификатор клиента (IP, fingerprint, userId)</param>
    /// <param name="endpoint">Название эндпоинта/контроллера</param>
    /// <param name="isAuthenticated">Аутентифицирован ли пользователь</param>
    /// <param name="controller"></param>
    /// <param name="package">Тип пакета пользователя (для аутентифицированных)</param>
    /// <returns>Уникальный ключ для хранения в Redis</returns>
    public string GenerateKey(string clientIdentifier, string endpoint, bool isAuthenticated, string controller, PackageEnum? package = null, string? group = null)
    {
        // The controller is not checked. A null or empty one leaves a leading ':' in the endpoint
        // segment.
        ArgumentException.ThrowIfNullOrWhiteSpace(clientIdentifier);
        ArgumentException.ThrowIfNullOrWhiteSpace(endpoint);

        var keyType = GetKeyType(isAuthenticated, package);
        // The controller is used in its given case, while the endpoint and group are lower-cased.
        // Dots in a group become colons: "auth.login" gives "auth:login".
        var normalizedEndpoint = string.IsNullOrWhiteSpace(group)
            ? $"{controller}:{endpoint.ToLowerInvariant()}"
            : group.ToLowerInvariant().Replace('.', ':');

        // Unversioned format, e.g. "rate_limit:auth:login:unauth:<id>". GenerateUserPattern finds
        // a key only when clientIdentifier ends in "user:<id>".
        return $"rate_limit:{normalizedEndpoint}:{keyType}:{clientIdentifier}";
    }

    /// <inheritdoc/>
    public string GenerateAnonymousScopeKey(RateLimitScope scope, string identity, string endpoint, string controller, string? group = null)
        => RateLimitKeyNaming.BuildAnonymousScopeKey(scope, identity, endpoint, controller, group);

    /// <summary>
    /// Определяет тип ключа на основе аутентификации и пакета
    /// </summary>
    private string GetKeyType(bool isAuthenticated, PackageEnum? package)
    {
        // Anonymous callers are "unauth" whatever package is passed.
        if (!isAuthenticated)
            return "unauth";

        if (package.HasValue && IsPremiumPackage(package.Value))
            return "premium";

        // "auth" and "premium" must stay in step with AuthenticatedTiers in RateLimitKeyNaming, or
        // user counters stop being recognised.
        return "auth";
    }

    /// <summary>
    /// Определяет, является ли пакет премиум
    /// </summary>
    private bool IsPremiumPackage(PackageEnum package)
    {
        // This relies on enum order: Company and every later value count as premium. Reordering
        // PackageEnum changes key names.
        return package >= PackageEnum.Company; // Company, Corporate, Unlimited считаются премиум
    }
    
    /// <summary>
    /// Генерирует паттерн для поиска всех rate limit ключей конкретного пользователя
    /// </summary>
    /// <param name="userId">Идентификатор пользователя</param>
    /// <returns>Паттерн для поиска ключей в Redis</returns>
    public string GenerateUserPattern(string userId)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(userId);

        return RateLimitKeyNaming.BuildUserPattern(userId);
    }
}
