/*
 * Turns a DateTime into a 17-digit timestamp string, which sorts in time order, and parses such a
 * string back into separate time and date strings for display.
 */
using System;
using UnityEngine;

public static class DateTimeExtensions
{
    public static string ToTimestamp(this DateTime value)
    {
        return value.ToString("yyyyMMddHHmmssfff");
    }

    public static string[] FromTimestamp(this string timestampStr)
    {
        bool isValid =
            DateTime.TryParseExact(timestampStr, "yyyyMMddHHmmssfff",
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.None, out DateTime timestamp);

        // Index 0 holds the time and index 1 the date; unparsable or null input gives two
        // two-space placeholders, so callers can always index both slots.
        return isValid ? new string[2] {timestamp.ToString("HH:mm:ss"),timestamp.ToString("dd/MM/yyyy") } : new string[2] { "  ", "  "};
    }
}
