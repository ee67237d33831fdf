// Stand-in for Teltano.Utils.StringExtensions, the string helpers the readers and writers use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Teltano.Utils
{
    public static class StringExtensions
    {
        public static bool ContainsAny(this string s, List<string> l, StringComparison c)
        {
            return s != null && l != null && l.Any(x => x != null && s.IndexOf(x, c) >= 0);
        }

        // A unique name for one object of a set: the name itself, or "<prefix> n" when it is empty;
        // a name already used gets " n" added. The result is added to used.
        public static string GenerateSequenceName(this string s, string prefix, ref List<string> used)
        {
            used = used ?? new List<string>();
            bool blank = string.IsNullOrWhiteSpace(s);
            string name = blank ? prefix : s.Trim();
            int n = 1;
            string result = blank ? name + " " + n++ : name;
            while (used.Contains(result, StringComparer.OrdinalIgnoreCase))
            {
                result = name + " " + n++;
            }
            used.Add(result);
            return result;
        }

        // Text whose UTF-8 bytes were read one byte a character is decoded again as UTF-8;
        // any other text is returned as it is.
        public static string ToUTF8(this string s)
        {
            if (string.IsNullOrEmpty(s) || s.All(c => c < 128) || s.Any(c => c > 255))
            {
                return s;
            }
            try
            {
                return new UTF8Encoding(false, true).GetString(s.Select(c => (byte)c).ToArray());
            }
            catch (ArgumentException)
            {
                return s;
            }
        }

        // A name taken from a text table: trimmed, without quotes and control characters.
        public static string ValidateString(this string s)
        {
            return s == null ? null : new string(s.Where(c => !char.IsControl(c) && c != '"' && c != '\'').ToArray()).Trim();
        }
    }
}
