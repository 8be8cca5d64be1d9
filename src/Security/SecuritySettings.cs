/*
 * Shape of the SecuritySettings section: Jwt holds the signing, encryption, issuer, audience and
 * session values, and ApiKey holds the shared request key.
 */
namespace Valmedex.Corelib.Security;

public class SecuritySettings
{
    public Jwt? Jwt { get; set; }
    public string? ApiKey { get; set; }
}

public class Jwt
{
    public string? SecretKey { get; set; }
    public string? EncryptKey { get; set; }
    public string? Audience { get; set; }
    public string? Issuer { get; set; }
    public bool SessionManagementIsEnabled { get; set; }
}
