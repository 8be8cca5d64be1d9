/*
 * Settings for issuing and checking fingerprints, bound from SecuritySettings:ClientFingerprint.
 */
namespace Valmedex.Corelib.Security.Fingerprint;

public sealed class ClientFingerprintOptions
{
    public const string SectionName = "SecuritySettings:ClientFingerprint";

    public ClientFingerprintMode Mode { get; set; }

    /// <summary>HMAC モード専用。MD5 モードでは使用しない。</summary>
    public string Secret { get; set; } = string.Empty;

    public int Md5SuffixLength { get; set; } = 5;

    /// <summary>
    /// Counted in lowercase hex characters of the HMAC, which has at most 64.
    /// </summary>
    public int HmacSuffixLength { get; set; } = 16;
}
