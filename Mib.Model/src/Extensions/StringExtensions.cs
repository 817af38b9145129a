/*
 * String helpers: stripping diacritics to approximate ASCII, and cutting -- comments off MIB lines
 * while tracking quotes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Mib.Model.Extensions
{
    public static class StringExtensions
    {
        public static string ToAscii(this string value)
        {
            string result = RemoveDiacritics(value);
            return result;
        }

        /// <summary>
        /// Cuts a trailing "--" comment off a line, ignoring "--" inside quoted text.
        /// </summary>
        internal static string RemoveComment(this string line, ref bool inQuote)
        {
            // inQuote is passed by ref, so a caller can carry an open quote into the next line.
            // For say "a--b" -- x the first dashes are quoted and kept, and the line is cut at the
            // second pair.
            for (int k = 0; k < line.Length; k++)
            {
                if (line[k] == '"')
                    inQuote = !inQuote;
                else if (!inQuote && line[k] == '-' && k + 1 < line.Length && line[k + 1] == '-')
                    return line.Remove(k);
            }
            return line;
        }
		static string RemoveDiacritics(this string value)
		{
			// Decomposing splits a letter like é into e plus a combining mark; dropping marks and
			// recomposing leaves e. Characters with no decomposition pass through, so the result
			// may still hold non-ASCII text.
			string normalized = value.Normalize(NormalizationForm.FormD);
			var sb = new StringBuilder();
			foreach (char c in normalized)
			{
				UnicodeCategory uc = CharUnicodeInfo.GetUnicodeCategory(c);
				if (uc != UnicodeCategory.NonSpacingMark)
				{
					sb.Append(c);
				}
			}

			return (sb.ToString().Normalize(NormalizationForm.FormC));
		}
    }
}
