/*
 * Parses five-field cron expressions (minute, hour, day of month, month, day of week) into boolean
 * lookup tables, then walks forward day by day, hour by hour and minute by minute to find the
 * first matching UTC minute after a given instant. TryParse turns each field into a table through
 * TryParseField, which uses SplitStep for "/n" steps and TryParseValue for numbers and names.
 * TryGetNextOccurrence only reads those tables. No state is shared between calls apart from the
 * two read-only name arrays.
 */
using System;
using System.Globalization;

namespace BrinoRex.DeployCenter.Admin.Pages;

/// <summary>
/// A deliberately small cron evaluator used only for an advisory schedule preview.
/// </summary>
internal static class DeployCenterCronPreview
{
    /// <summary>
    /// Index 0 is "jan", so TryParseValue adds one for month names; in DayNames the index already
    /// equals the DayOfWeek number, with "sun" as 0.
    /// </summary>
    private static readonly string[] MonthNames = [ "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" ];
    private static readonly string[] DayNames = [ "sun", "mon", "tue", "wed", "thu", "fri", "sat" ];

    public static bool IsValid(string? expression)
    {
        return TryParse(expression, out var _);
    }

    public static bool TryGetNextOccurrence(
        string? expression,
        DateTimeOffset afterUtc,
        out DateTimeOffset nextUtc)
    {
        nextUtc = default;

        if (!TryParse(expression, out var fields))
        {
            return false;
        }

        // Seconds are dropped and one minute is added so the result is strictly later: 10:15:30
        // becomes 10:16:00.
        var candidate = new DateTime(
            afterUtc.Year,
            afterUtc.Month,
            afterUtc.Day,
            afterUtc.Hour,
            afterUtc.Minute,
            second: 0,
            DateTimeKind.Utc).AddMinutes(1);

        var day = candidate.Date;
        // The search covers 1830 days. An expression that never matches, such as "0 0 30 2 *",
        // makes the method return false after that.
        for (var dayOffset = 0; dayOffset < 366 * 5; dayOffset++)
        {
            if (!fields.Months[day.Month])
            {
                day = day.AddDays(1);
                continue;
            }

            var dayOfMonthMatches = fields.DaysOfMonth[day.Day];
            var dayOfWeekMatches = fields.DaysOfWeek[(int)day.DayOfWeek];
            // If both day fields are restricted, either one matching is enough, so "0 0 1 * mon"
            // fires on the 1st and on every Monday. Otherwise each restricted field must match.
            var dayMatches = fields.DomRestricted && fields.DowRestricted
                ? dayOfMonthMatches || dayOfWeekMatches
                : (!fields.DomRestricted || dayOfMonthMatches) && (!fields.DowRestricted || dayOfWeekMatches);

            if (!dayMatches)
            {
                day = day.AddDays(1);
                continue;
            }

            // Only the first day starts at the candidate hour; later days start at midnight.
            var firstHour = dayOffset == 0 && day == candidate.Date ? candidate.Hour : 0;
            for (var hour = firstHour; hour < 24; hour++)
            {
                if (!fields.Hours[hour])
                {
                    continue;
                }

                // The candidate minute is a lower bound only within the candidate's own hour on
                // the first day.
                var firstMinute = dayOffset == 0 && day == candidate.Date && hour == candidate.Hour
                    ? candidate.Minute
                    : 0;
                for (var minute = firstMinute; minute < 60; minute++)
                {
                    if (!fields.Minutes[minute])
                    {
                        continue;
                    }

                    nextUtc = new DateTimeOffset(day.Year, day.Month, day.Day, hour, minute, second: 0, TimeSpan.Zero);
                    return true;
                }
            }

            day = day.AddDays(1);
        }

        return false;
    }

    private static bool TryParse(string? expression, out CronFields fields)
    {
        fields = default;
        if (string.IsNullOrWhiteSpace(expression))
        {
            return false;
        }

        // Only spaces separate fields, and there must be exactly five.
        var parts = expression.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (parts.Length != 5)
        {
            return false;
        }

        // Day of week accepts 0 to 7 because 7 is another spelling of Sunday.
        if (!TryParseField(parts[0], 0, 59, names: null, out var minute, out _)
            || !TryParseField(parts[1], 0, 23, names: null, out var hours, out _)
            || !TryParseField(parts[2], 1, 31, names: null, out var days, out var domRestricted)
            || !TryParseField(parts[3], 1, 12, MonthNames, out var months, out _)
            || !TryParseField(parts[4], 0, 7, DayNames, out var weekDays, out var dowRestricted))
        {
            return false;
        }

        // Value 7 is folded into 0, and the slice keeps indexes 0 to 6 so they line up with
        // DayOfWeek.
        if (weekDays[7])
        {
            weekDays[0] = true;
        }

        fields = new CronFields(minute, hours, days, months, weekDays[..7], domRestricted, dowRestricted);
        return true;
    }

    private static bool TryParseField(
        string field,
        int min,
        int max,
        string[]? names,
        out bool[] set,
        out bool restricted)
    {
        // The array has max + 1 slots so values index it directly; slots below min, such as month
        // 0, stay false.
        set = new bool[max + 1];
        restricted = field != "*";

        foreach (var segmentText in field.Split(','))
        {
            if (segmentText.Length == 0)
            {
                return false;
            }

            // The step is 1 when there is no "/". A step that is missing, not made of digits, or
            // zero rejects the field.
            var (expression, step) = SplitStep(segmentText);
            if (step is null or < 1)
            {
                return false;
            }

            int start, end;
            if (expression == "*")
            {
                start = min;
                end = max;
            }
            else
            {
                // A single value gives start equal to end. "5-3" and "1-2-3" are rejected.
                var rangeParts = expression.Split('-');
                if (rangeParts.Length > 2
                    || !TryParseValue(rangeParts[0], min, max, names, out start)
                    || !TryParseValue(rangeParts.Length == 2 ? rangeParts[1] : rangeParts[0], min, max, names, out end)
                    || start > end)
                {
                    return false;
                }
            }

            // For example, "10-30/10" sets 10, 20 and 30.
            for (var value = start; value <= end; value += step.Value)
            {
                set[value] = true;
            }
        }

        return true;
    }

    private static (string Expression, int? Step) SplitStep(string segment)
    {
        var stepSeparatorIndex = segment.IndexOf('/');
        if (stepSeparatorIndex < 0)
        {
            return (segment, 1);
        }

        // NumberStyles.None accepts digits only, with no sign or whitespace.
        if (!int.TryParse(
                segment[(stepSeparatorIndex + 1)..],
                NumberStyles.None,
                CultureInfo.InvariantCulture,
                out var step))
        {
            return (segment[..stepSeparatorIndex], null);
        }

        return (segment[..stepSeparatorIndex], step);
    }

    private static bool TryParseValue(string text, int min, int max, string[]? names, out int value)
    {
        if (names is not null)
        {
            // Names match case-insensitively and are tried before numbers, so ranges such as
            // "mon-fri" work.
            var nameIndex = Array.IndexOf(names, text.ToLowerInvariant());
            if (nameIndex >= 0)
            {
                // The reference check against MonthNames decides whether to add the one-based
                // offset.
                value = names == MonthNames ? nameIndex + 1 : nameIndex;
                return true;
            }
        }

        return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out value)
            && value >= min
            && value <= max;
    }

    private readonly record struct CronFields(
        bool[] Minutes,
        bool[] Hours,
        bool[] DaysOfMonth,
        bool[] Months,
        bool[] DaysOfWeek,
        bool DomRestricted,
        bool DowRestricted);
}
