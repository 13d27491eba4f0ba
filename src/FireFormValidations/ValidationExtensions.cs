using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace FireFormValidations
{
    /// <summary>
    /// The tests that the form rules are written in.
    /// </summary>
    public static class ValidationExtensions
    {
        public static bool IsEmpty(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool IsEmpty(this decimal? value)
        {
            return !value.HasValue;
        }

        public static bool IsEmpty(this DateTime? value)
        {
            return !value.HasValue;
        }

        public static bool IsMatch(this string value, string pattern)
        {
            return Regex.IsMatch(value, pattern);
        }

        /// <summary>
        /// Matches the amount as written with the invariant culture, e.g. "-1234.5".
        /// </summary>
        public static bool IsMatch(this decimal? value, string pattern)
        {
            return Regex.IsMatch(value?.ToString(CultureInfo.InvariantCulture) ?? "", pattern);
        }

        public static bool IsEqual(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.Ordinal);
        }

        public static bool IsTrue(this bool? value)
        {
            return value == true;
        }

        public static bool IsZero(this decimal? value)
        {
            return value == 0;
        }

        /// <summary>
        /// Compares with the sum of the values given (missing ones add nothing); a missing value
        /// on the left is never less.
        /// </summary>
        public static bool IsLessThan(this decimal? value, params decimal?[] values)
        {
            return value < values.Sum();
        }

        public static bool IsGreaterThan(this decimal? value, params decimal?[] values)
        {
            return value > values.Sum();
        }

        /// <summary>
        /// Whether the date lies within from and to (MM/dd/yyyy), both ends included.
        /// </summary>
        public static bool IsBetween(this DateTime? value, string from, string to)
        {
            DateTime start = DateTime.ParseExact(from, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            DateTime end = DateTime.ParseExact(to, "MM/dd/yyyy", CultureInfo.InvariantCulture);
            return value >= start && value <= end;
        }
    }
}
