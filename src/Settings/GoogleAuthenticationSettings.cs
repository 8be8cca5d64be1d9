namespace Valmedex.Corelib.Settings;

/// <summary>
/// OAuth client credentials bound from configuration. Both stay null when unset.
/// </summary>
public class GoogleAuthenticationSettings
{
    /// <summary>
    /// Client ID
    /// </summary>
    public string ClientId { get; set; }
    /// <summary>
    /// Client Secret
    /// </summary>
    public string ClientSecret { get; set; }
}
