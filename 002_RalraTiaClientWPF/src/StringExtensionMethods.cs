/*
 * String helpers: ToStream wraps text in a readable memory stream, and MultiLineToArray splits
 * text into its non-empty lines.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RalraTia.Client.WPF
{
    public static class StringExtensionMethods
    {
        public static Stream ToStream(this string input)
        {
            MemoryStream memStream = new MemoryStream();
            StreamWriter writer = new StreamWriter(memStream);
            writer.Write(input);
            writer.Flush();
            // Rewinds so the reader starts at the first byte; the writer is not disposed, because
            // that would also close the returned stream.
            memStream.Position = 0;
            return memStream;
        }


        public static String[] MultiLineToArray(this string input)
        {
            List<string> delimiters = new List<string>() { "\r\n", "\r", "\n" };
            if (!delimiters.Contains(Environment.NewLine))
                delimiters.Add(Environment.NewLine);

            // "\r\n" is listed first so it counts as one break, and blank lines are dropped:
            // "a\r\n\r\nb" gives a and b.
            return input.Split(delimiters.ToArray(), StringSplitOptions.RemoveEmptyEntries);
        }

    }
}
