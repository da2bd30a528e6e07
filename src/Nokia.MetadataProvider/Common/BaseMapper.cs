/*
 * Base for mappers from one type to another: subclasses supply Map, and MapAsync by default just
 * wraps its result in a task. The parse helpers turn strings into values without throwing on bad
 * input, falling back to DateTime.MinValue for dates, 0 for numbers and null for the nullable
 * double.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Nokia.MetadataProvider.Common
{
    internal abstract class BaseMapper<T1, T2> : IMapper<T1, T2>
    {
        public abstract T2 Map(T1 source);

        /// <summary>
        /// Runs Map synchronously; as an async method, any exception from Map ends up in the
        /// returned task rather than being thrown at the call.
        /// </summary>
        public virtual async Task<T2> MapAsync(T1 source)
        {
            return Map(source);
        }

        public DateTime ParseDateTime(string dateTimeStr)
        {
            DateTime result;

            // Uses the current culture; null, empty or unparseable text all give
            // DateTime.MinValue.
            if(! DateTime.TryParse(dateTimeStr, out result))
            {
                result = DateTime.MinValue;
            }

            return result;
        }

        /// <summary>
        /// Parses a time given as Unix seconds, into local time; DateTime.MinValue if it isn't one.
        /// </summary>
        public DateTime ParseUnixTime(string unixSecondsStr)
        {
            long seconds;

            // FromUnixTimeSeconds throws outside the DateTimeOffset range, so out-of-range seconds
            // are rejected here and get the MinValue fallback too; "0" becomes midnight, 1 January
            // 1970 UTC, shown in local time.
            if(! Int64.TryParse(unixSecondsStr, out seconds) || seconds < DateTimeOffset.MinValue.ToUnixTimeSeconds() || seconds > DateTimeOffset.MaxValue.ToUnixTimeSeconds())
            {
                return DateTime.MinValue;
            }

            return DateTimeOffset.FromUnixTimeSeconds(seconds).LocalDateTime;
        }

        public uint ParseUInt(string uintStr)
        {
            uint result;

            if(! UInt32.TryParse(uintStr, out result))
            {
                result = 0;
            }

            return result;
        }

        public ulong ParseULong(string ulongStr)
        {
            ulong result;

            if(! UInt64.TryParse(ulongStr, out result))
            {
                result = 0;
            }

            return result;
        }

        public int ParseInt(string intStr)
        {
            int result;

            if(! Int32.TryParse(intStr, out result))
            {
                result = 0;
            }

            return result;
        }

        public double ParseDouble(string doubleStr)
        {
            double result;

            // Invariant culture with thousands allowed, so "1,234.5" parses as 1234.5 on any
            // machine.
            if(! Double.TryParse(doubleStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                result = 0;
            }

            return result;
        }

        public float ParseFloat(string floatStr)
        {
            float result;

            if(! float.TryParse(floatStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                result = 0;
            }

            return result;
        }

        public double? ParseNullableDouble(string doubleStr)
        {
            double tmp;
            // Unlike ParseDouble, null tells unparseable input apart from a real 0.
            double? result = null;

            if(Double.TryParse(doubleStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out tmp))
            {
                result = tmp;
            }

            return result;
        }
    }
}
