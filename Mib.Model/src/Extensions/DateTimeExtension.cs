/*
 * Parses the date-time strings found in MIB text by trying a fixed list of exact patterns.
 */
using System;
using System.Globalization;

namespace Mib.Model.Extensions
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// Patterns are tried in order with the invariant culture, and the first that fits wins, so
        /// an ambiguous string takes the earliest reading. A string matching none throws
        /// NotSupportedException. The Z patterns match Z as a literal character, and FFFFFFF
        /// accepts zero to seven fraction digits.
        /// </summary>
        public static DateTime NormalizeAsnDateTimeFormat(this string dateTime)
        {
            DateTime result;
            if (!DateTime.TryParseExact(dateTime, "yyyyMMddHHmmssZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) &&
                !DateTime.TryParseExact(dateTime, "yyyyMMddHHmmZ", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) &&
                !DateTime.TryParseExact(dateTime, "yyyyMMddHHmmsszzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) &&
                !DateTime.TryParseExact(dateTime, "yyyyMMddHHmmzzz", CultureInfo.InvariantCulture, DateTimeStyles.None, out result) &&
                !DateTime.TryParseExact(dateTime, "yyyyMMddHHmmssFFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out result)&&
                !DateTime.TryParseExact(dateTime, "yyyyMMddHHmmFFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out result)&&
                !DateTime.TryParseExact(dateTime, "yyyyMMddHHFFFFFFF", CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                )
                throw new NotSupportedException();

            return result;
        }
    }
}
