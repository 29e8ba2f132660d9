using System;
using dradaria.agent.framework.Communication.APC;
using dradaria.agent.framework.Communication.DataStructures;

namespace dradaria.agent.framework.Communication.APC
{
    /// <summary>
    /// Comparisons whose duration does not depend on where the inputs first differ.
    /// </summary>
    public static class SecurityUtils
    {
        /// <summary>
        /// People should be using GetHashedAndSaltedAuthenticationKey when checking keys to prevent timing attacks.
        /// Strings are already protected in many equals operations. Extra defense here.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool ConstantTimeStringEquals(string a, string b)
        {
            // Make sure that we are NOT dealing with default null. Null is equiv to string.Empty
            a = a ?? String.Empty;
            b = b ?? String.Empty;
            // We are doing a->a and b->b comparisons but checking the xor of lengths. For example if a->a != b->b and a or b is longer.
            int result = a.Length ^ b.Length;
            // The loop runs to the longer length on every call and never exits early, so timing
            // depends only on the lengths.
            int maxChars = Math.Max(a.Length, b.Length);
            for (int i = 0; i < maxChars; i++)
            {
                // If we are out of bounds, the check of (a.Len ^ b.Len) captures some of the comparison already.
                // Using 0 for padding to preserve expected behaviour.
                char achar = i < a.Length ? a[i] : (char)0;
                char bchar = i < b.Length ? b[i] : (char)0;
                result |= achar ^ bchar;
            }
            return result == 0;
        }

        /// <summary>
        /// People should be using GetHashedAndSaltedAuthenticationKey when checking keys to prevent timing attacks.
        /// Strings are already protected in many equals operations. Extra defense here.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool ConstantTimeByteArrayEquals(byte[] a, byte[] b)
        {
            // Make sure that we are NOT dealing with default null. Null is equiv to string.Empty
            a = a ?? new byte[] { };
            b = b ?? new byte[] { };
            // We are doing a->a and b->b comparisons but checking the xor of lengths. For example if a->a != b->b and a or b is longer.
            int result = a.Length ^ b.Length;
            int maxChars = Math.Max(a.Length, b.Length);
            for (int i = 0; i < maxChars; i++)
            {
                // If we are out of bounds, the check of (a.Len ^ b.Len) captures some of the comparison already.
                // Using 0 for padding to preserve expected behaviour.
                byte aByte = i < a.Length ? a[i] : (byte)0;
                byte bByte = i < b.Length ? b[i] : (byte)0;
                result |= aByte ^ bByte;
            }
            return result == 0;
        }
    }
}
