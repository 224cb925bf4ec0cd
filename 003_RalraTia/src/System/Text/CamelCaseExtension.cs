/*
 * Upper-cases each letter at the start or after a non-letter, leaving the rest unchanged:
 * "foo_bar2x" becomes "Foo_Bar2X". A null input throws.
 */
using System;

namespace System.Text
{
    public static class CamelCaseExtension
    {
        public static string ToCamelCase(this string input)
        {
            string ret = string.Empty;
            bool capLetter = true;

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (capLetter && char.IsLetter(c)) ret += c.ToString().ToUpper();
                else ret += c.ToString();

                if (!char.IsLetter(c)) capLetter = true;
                else capLetter = false;
            }

            return ret;
        }
    }
}
