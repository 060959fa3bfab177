using System;
using System.Globalization;

namespace WELRODOR.Utils
{
    /// <summary>
    /// Converts database values, which may be null, DBNull, boxed values or strings.
    /// </summary>
    public static class CommonHelper
    {
        /// <summary>
        /// The value as an int, null when it is missing or not a number.
        /// </summary>
        public static int? GetInt(object value)
        {
            int result;
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (int?)null;
        }

        /// <summary>
        /// The value as an int, defaultValue when it is missing or not a number.
        /// </summary>
        public static int GetInt(object value, int defaultValue)
        {
            return GetInt(value) ?? defaultValue;
        }

        /// <summary>
        /// The value as a date, null when it is missing or not a date.
        /// </summary>
        public static DateTime? GetDate(object value)
        {
            if (value is DateTime)
            {
                return (DateTime)value;
            }

            DateTime result;
            return DateTime.TryParse(Convert.ToString(value), out result) ? result : (DateTime?)null;
        }

        /// <summary>
        /// The value as a bool, false when it is missing.
        /// </summary>
        public static bool GetBool(object value)
        {
            return GetBool(value, false);
        }

        /// <summary>
        /// The value as a bool: a bool as it is, a number as true when not 0, "true" or "false",
        /// else defaultValue.
        /// </summary>
        public static bool GetBool(object value, bool defaultValue)
        {
            if (value is bool)
            {
                return (bool)value;
            }

            bool result;
            if (bool.TryParse(Convert.ToString(value), out result))
            {
                return result;
            }

            int number;
            return int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out number) ? number != 0 : defaultValue;
        }

        /// <summary>
        /// The value as a Guid, Guid.Empty when it is missing or not a Guid.
        /// </summary>
        public static Guid GetGuid(object value)
        {
            if (value is Guid)
            {
                return (Guid)value;
            }

            Guid result;
            return Guid.TryParse(Convert.ToString(value), out result) ? result : Guid.Empty;
        }
    }
}
