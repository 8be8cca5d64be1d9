/*
 * Issues and checks fingerprints made of a payload followed by a hash suffix. Issue appends either
 * the start of an MD5 hash or a truncated HMAC-SHA256 of the payload. IsValid splits the suffix
 * off and recomputes it, with Mode choosing MD5, HMAC or either. Options are read on each call.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.Options;
using Valmedex.Corelib.Utilities;

namespace Valmedex.Corelib.Security.Fingerprint;

/// <inheritdoc cref="IClientFingerprintValidator" />
public sealed class ClientFingerprintValidator : IClientFingerprintValidator
{
    private readonly IOptionsMonitor<ClientFingerprintOptions> _options;

    public ClientFingerprintValidator(IOptionsMonitor<ClientFingerprintOptions> options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
    }

    public bool IsValid(string fingerprint)
    {
        var options = _options.CurrentValue;

        // Every mode except Hmac and AcceptBoth, Md5Suffix included, uses the MD5 rule; AcceptBoth
        // tries HMAC first.
        return options.Mode switch
        {
            ClientFingerprintMode.Hmac => IsHmacValid(fingerprint, options),
            ClientFingerprintMode.AcceptBoth =>
                IsHmacValid(fingerprint, options)
                || MD5HashUtils.IsMD5SuffixValid(fingerprint, options.Md5SuffixLength),
            _ => MD5HashUtils.IsMD5SuffixValid(fingerprint, options.Md5SuffixLength)
        };
    }

    public string Issue(string payload)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(payload);

        var options = _options.CurrentValue;

        // Only Md5Suffix issues MD5 suffixes; any other mode issues HMAC and throws if Secret is
        // empty.
        if (options.Mode == ClientFingerprintMode.Md5Suffix)
        {
            var hash = MD5HashUtils.ComputeMd5Hash(payload);
            if (hash is not null)
            {
                return payload + hash[..Math.Min(options.Md5SuffixLength, hash.Length)];
            }

            // A null hash leaves the payload with no suffix.
            return payload;
        }

        RequireSecret(options);
        return payload + ComputeHmac(payload, options);
    }

    private static bool IsHmacValid(string fingerprint, ClientFingerprintOptions options)
    {
        // An empty secret makes the HMAC check return false rather than throw.
        if (string.IsNullOrEmpty(options.Secret))
        {
            return false;
        }

        // At least one payload character must remain, so with the default of 16 a 16-character
        // fingerprint is rejected.
        if (string.IsNullOrEmpty(fingerprint) || fingerprint.Length <= options.HmacSuffixLength)
        {
            return false;
        }

        var suffix = fingerprint[^options.HmacSuffixLength..];
        var expected = ComputeHmac(fingerprint[..^options.HmacSuffixLength], options);

        // The comparison time does not depend on where the bytes differ; the expected value is
        // lowercase, so an uppercase suffix fails.
        return CryptographicOperations.FixedTimeEquals(
            Encoding.UTF8.GetBytes(expected),
            Encoding.UTF8.GetBytes(suffix));
    }

    private static string ComputeHmac(string payload, ClientFingerprintOptions options)
    {
        var digest = HMACSHA256.HashData(
            Encoding.UTF8.GetBytes(options.Secret),
            Encoding.UTF8.GetBytes(payload));

        // SHA-256 gives 32 bytes, that is 64 hex characters; the default keeps the first 16.
        return Convert.ToHexString(digest).ToLower(System.Globalization.CultureInfo.InvariantCulture)
            [..Math.Min(options.HmacSuffixLength, digest.Length * 2)];
    }

    private static void RequireSecret(ClientFingerprintOptions options)
    {
        if (string.IsNullOrEmpty(options.Secret))
        {
            throw new InvalidOperationException(
                $"HMAC fingerprints require '{ClientFingerprintOptions.SectionName}:Secret' to be configured.");
        }
    }
}
