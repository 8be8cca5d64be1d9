using System.Security.Cryptography;
using System.Text;

namespace Valmedex.Corelib.Utilities
{
    public static class MD5HashUtils
    {
        /// <summary>
        /// Returns 32 lowercase hex characters, or null when input is null, empty or
        /// whitespace-only.
        /// </summary>
        public static string? ComputeMd5Hash(string input)
        {
            if (string.IsNullOrEmpty(input)|| string.IsNullOrWhiteSpace(input)) return null;
            Span<byte> inputBytes = Encoding.UTF8.GetBytes(input);
            // An MD5 digest is always MD5.HashSizeInBytes long, so the buffer fits exactly and stays on the stack.
            Span<byte> hashBytes = stackalloc byte[MD5.HashSizeInBytes];

            if (!MD5.TryHashData(inputBytes, hashBytes, out int bytesWritten) || bytesWritten != MD5.HashSizeInBytes)
            {
                return null; // hashing failed
            }

            return Convert.ToHexString(hashBytes).ToLowerInvariant();
        }
        private static bool IsHexString(string input)
        {
            // Accepts both upper and lower case hex digits.
            return input.All(c => Uri.IsHexDigit(c));
        }
        /// <summary>
        /// True when the last suffixLength characters match the start of the MD5 of everything
        /// before them, ignoring case. For example, "abc" followed by the first five hex characters
        /// of MD5("abc").
        /// </summary>
        public static bool IsMD5SuffixValid(string input, int suffixLength = 5)
        {

            // Validate suffix length is within valid range
            if (suffixLength <= 0 || suffixLength > 32)
            {
                throw new ArgumentException("Suffix Length must be between 1 and 32", nameof(suffixLength));
            }

            // Input must be longer than suffix length
            if (string.IsNullOrEmpty(input) || input.Length <= suffixLength)
            {
                return false;
            }
            // Extract suffix and the rest of the string
            string suffix = input[^suffixLength..]; // Last n chars
            // The length check above guarantees at least one character remains to hash.
            string toHash = input[..^suffixLength]; // All but the last n chars

            // Suffix must be valid hex
            if (!IsHexString(suffix))
            {
                return false;
            }

            var hash = ComputeMd5Hash(toHash);

            // A whitespace-only prefix hashes to null, so such input is rejected here.
            if (hash == null)
            {
                return false;
            }
            // Compare the first N chars of the hash to the suffix
            return hash.StartsWith(suffix, StringComparison.OrdinalIgnoreCase);
        }
    }
}
