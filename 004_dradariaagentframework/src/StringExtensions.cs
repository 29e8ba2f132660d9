/*
 * Adds ToSha256Hash, which returns the SHA-256 of a string's UTF-8 bytes as 64 lowercase hex
 * characters.
 */
using System;

namespace dradaria.agent.framework
{
    public static class StringExtensions
    {
        public static string ToSha256Hash(this string input)
        {
            // Null and empty input both return string.Empty, not a hash.
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(input);
                var hash = sha256.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", "").ToLower();
            }
        }
    }
}
