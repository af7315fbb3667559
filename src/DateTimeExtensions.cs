/*
 * Finds a date's week within its month: the Sunday-based week of year of the date, minus that of
 * the month's first day, plus one.
 */
using System;
using System.Globalization;

internal static class DateTimeExtensions
{
    public static int GetWeekOfMonth(this DateTime time)
    {
        DateTime first = new DateTime(time.Year, time.Month, 1);
        return time.GetWeekOfYear() - first.GetWeekOfYear() + 1;
    }

    private static int GetWeekOfYear(this DateTime time)
    {
        return (_gc.GetWeekOfYear(time, CalendarWeekRule.FirstDay, DayOfWeek.Sunday));
    }

    private static GregorianCalendar _gc = new GregorianCalendar();
}
