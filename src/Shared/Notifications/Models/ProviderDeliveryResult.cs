namespace Valmedex.Corelib.Shared.Notifications.Models;

/// <summary>
/// Outcome of a single notification for one provider.
/// </summary>
public sealed record ProviderDeliveryResult(
    string Provider,
    bool Succeeded,
    string? Error = null,
    long ElapsedMs = 0)
{
    /// <summary>
    /// Ok always carries a null error; Fail marks the result unsuccessful and keeps the error text.
    /// </summary>
    public static ProviderDeliveryResult Ok(string provider, long elapsedMs) =>
        new(provider, true, null, elapsedMs);

    public static ProviderDeliveryResult Fail(string provider, string error, long elapsedMs) =>
        new(provider, false, error, elapsedMs);
}
