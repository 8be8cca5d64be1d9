/*
 * Lists three fingerprint modes and declares two methods: one checks a fingerprint string and one
 * issues a fingerprint string from a payload.
 */
namespace Valmedex.Corelib.Security.Fingerprint;

public enum ClientFingerprintMode
{
    Md5Suffix,
    Hmac,
    AcceptBoth
}

public interface IClientFingerprintValidator
{
    bool IsValid(string fingerprint);
    string Issue(string payload);
}
