/*
 * Token-issuing values: keys, issuer, audience, the not-before delay and the access and refresh
 * lifetimes (named in minutes), plus two switches for concurrent logins and signing out every
 * client.
 */
namespace Valmedex.Corelib.Settings;

public class JwtSettings
{
    public string SecretKey { get; set; }
    public string Encryptkey { get; set; }
    public string Issuer { get; set; }
    public string Audience { get; set; }
    public int NotBeforeMinutes { get; set; }
    public int AccessTokenExpirationMinutes { get; set; }
    public int RefreshTokenExpirationMinutes { get; set; }
    public bool AllowMultipleLoginsFromTheSameUser { get; set; }
    public bool AllowSignoutAllUserActiveClients { get; set; }
}
