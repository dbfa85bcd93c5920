/*
 * The list and Graph overloads both end in the string Parse, which splits a rule into upper-cased
 * key/value parts, drops parts that change nothing, maps FREQ to a RecurrenceType with its
 * parameters, and falls back to CustomFrequency when any part is left over or a number is out of
 * range. ToString goes the other way for the kinds a rule can hold. Both directions share the day
 * table, so weekday number n is dayCodes[n - 1]; the class keeps no other state.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRix.JalreZoCloudServices
{
    /// <summary>
    /// Converts between iCalendar recurrence lines (RFC 5545 "RRULE:FREQ=WEEKLY;BYDAY=MO,WE") and
    /// <see cref="Frequency"/>. A rule that fits no single RecurrenceType gives CustomFrequency;
    /// several lines (a rule with EXDATE or RDATE lines) give MultipleItems; none gives OneTime.
    /// </summary>
    public class CalendarRecurrenceParser
    {
        /// <summary>
        /// Order matters: a weekday's number is its index here plus one, so MO is 1 and SU is 7.
        /// </summary>
        private static readonly string[] dayCodes = { "MO", "TU", "WE", "TH", "FR", "SA", "SU" };
        private const string workDayList = "MO,TU,WE,TH,FR";

        public Frequency Parse(IEnumerable<string> rules)
        {
            List<string> lines = rules?.Where(x => !string.IsNullOrWhiteSpace(x)).ToList() ?? new List<string>();
            // A single line is parsed on its own; an empty or null list gives Parse(null), which
            // is OneTime.
            return lines.Count > 1 ? new Frequency { Recurrence = RecurrenceType.MultipleItems } : Parse(lines.FirstOrDefault());
        }

        /// <summary>
        /// A Graph pattern, read as the rule line it stands for; a monthly or yearly pattern on
        /// weekdays (a relative one) gives CustomFrequency.
        /// </summary>
        public Frequency Parse(Microsoft.Graph.RecurrencePattern pattern)
        {
            if (pattern == null)
            {
                return Parse((string)null);
            }
            // Absolute and relative monthly patterns both fall through to MONTHLY.
            string freq = pattern.Type switch
            {
                Microsoft.Graph.RecurrencePatternType.Daily => "DAILY",
                Microsoft.Graph.RecurrencePatternType.Weekly => "WEEKLY",
                Microsoft.Graph.RecurrencePatternType.AbsoluteYearly or Microsoft.Graph.RecurrencePatternType.RelativeYearly => "YEARLY",
                _ => "MONTHLY"
            };
            // A Graph weekday becomes its first two letters upper-cased, so Monday and Wednesday
            // give "MO,WE". A relative monthly pattern then carries BYDAY, which MONTHLY does not
            // accept, and so becomes CustomFrequency.
            string days = pattern.DaysOfWeek?.Any() == true ? string.Join(",", pattern.DaysOfWeek.Select(d => d.ToString().Substring(0, 2).ToUpperInvariant())) : null;
            return Parse("RRULE:FREQ=" + freq + Part("INTERVAL", pattern.Interval?.ToString()) + Part("BYMONTH", pattern.Month > 0 ? pattern.Month.ToString() : null)
                + Part("BYDAY", days) + Part("BYMONTHDAY", pattern.DayOfMonth > 0 ? pattern.DayOfMonth.ToString() : null));
        }

        public Frequency Parse(string rule)
        {
            var f = new Frequency { Recurrence = RecurrenceType.OneTime };
            if (string.IsNullOrWhiteSpace(rule))
            {
                return f;
            }

            string text = rule.Trim();
            if (text.StartsWith("RRULE:", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(6);
            }
            var parts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in text.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                string[] kv = part.Split('=', 2);
                // Keys are matched without regard to case through the dictionary, and values are
                // upper-cased. A part without '=' keeps its key with a null value, and a repeated
                // key keeps its last value.
                parts[kv[0]] = kv.Length == 2 ? kv[1].ToUpperInvariant() : null;
            }
            // The week start and an interval of 1 change nothing the common form can hold.
            parts.Remove("WKST");
            // After this step, interval is null or a value other than "1", so
            // FREQ=DAILY;INTERVAL=1 still gives Daily.
            if (parts.TryGetValue("INTERVAL", out string interval) && interval == "1")
            {
                parts.Remove("INTERVAL");
                interval = null;
            }
            parts.TryGetValue("BYDAY", out string byDay);
            parts.TryGetValue("BYMONTHDAY", out string byMonthDay);
            parts.TryGetValue("BYMONTH", out string byMonth);
            parts.TryGetValue("FREQ", out string freq);

            string[] keys;
            // A missing part (null) passes each range check. BYMONTHDAY may be negative, counting
            // from the month end, but not 0. A list such as "1,15" fails int.TryParse and marks
            // the rule invalid.
            bool valid = IsNumber(interval, 1, int.MaxValue) && IsNumber(byMonthDay, -31, 31) && byMonthDay != "0" && IsNumber(byMonth, 1, 12);
            switch (freq)
            {
                case "SECONDLY":
                case "MINUTELY":
                case "HOURLY":
                    // Enum.Parse ignores case, so "HOURLY" gives RecurrenceType.Hourly.
                    f.Recurrence = (RecurrenceType)Enum.Parse(typeof(RecurrenceType), freq, true);
                    f.RecurrenceParam1 = interval;
                    keys = new[] { "FREQ", "INTERVAL" };
                    break;
                case "DAILY":
                    // Only this exact order of the five day codes gives WorkDays. "TU,MO,WE,TH,FR"
                    // gives Daily, but BYDAY is not among its keys, so the result is
                    // CustomFrequency. An interval above 1 also leads to CustomFrequency here.
                    f.Recurrence = byDay == workDayList ? RecurrenceType.WorkDays : RecurrenceType.Daily;
                    keys = byDay == workDayList ? new[] { "FREQ", "BYDAY" } : new[] { "FREQ" };
                    break;
                case "WEEKLY":
                    f.Recurrence = RecurrenceType.Weekly;
                    f.RecurrenceParam1 = interval;
                    // An unknown or ordinal code such as "1MO" gets IndexOf -1, which becomes 0.
                    // For example, "FREQ=WEEKLY;INTERVAL=2;BYDAY=MO,WE" gives Param1 "2" and
                    // Param2 "1,3".
                    f.RecurrenceParam2 = byDay == null ? null : string.Join(",", byDay.Split(',').Select(d => Array.IndexOf(dayCodes, d) + 1));
                    valid &= f.RecurrenceParam2?.Split(',').Contains("0") != true;
                    keys = new[] { "FREQ", "INTERVAL", "BYDAY" };
                    break;
                case "MONTHLY":
                    f.Recurrence = RecurrenceType.Monthly;
                    f.RecurrenceParam1 = interval;
                    f.RecurrenceParam2 = byMonthDay;
                    keys = new[] { "FREQ", "INTERVAL", "BYMONTHDAY" };
                    break;
                case "YEARLY":
                    f.Recurrence = RecurrenceType.Yearly;
                    f.RecurrenceParam1 = byMonth;
                    f.RecurrenceParam2 = byMonthDay;
                    keys = new[] { "FREQ", "BYMONTH", "BYMONTHDAY" };
                    break;
                default:
                    // An empty key list sends a missing or unknown FREQ to CustomFrequency below.
                    keys = new string[0];
                    break;
            }

            // Anything else (COUNT, UNTIL, BYSETPOS, ordinal weekdays, lists of month days...) has
            // no place in the common form.
            if (!valid || keys.Length == 0 || parts.Keys.Any(k => !keys.Contains(k, StringComparer.OrdinalIgnoreCase)))
            {
                // A fresh instance is returned, so none of the partly filled parameters leak out.
                return new Frequency { Recurrence = RecurrenceType.CustomFrequency };
            }
            return f;
        }

        /// <summary>
        /// One "RRULE:" line. WorkDays loses its holiday list; kinds no rule can express throw
        /// NotSupportedException.
        /// </summary>
        public string ToString(Frequency f)
        {
            switch (f.Recurrence)
            {
                case RecurrenceType.Secondly:
                case RecurrenceType.Minutely:
                case RecurrenceType.Hourly:
                case RecurrenceType.Daily:
                case RecurrenceType.Monthly:
                    // Hourly with Param1 "3" gives "RRULE:FREQ=HOURLY;INTERVAL=3". Monthly with
                    // Param1 "3" and Param2 "15" gives
                    // "RRULE:FREQ=MONTHLY;INTERVAL=3;BYMONTHDAY=15".
                    return "RRULE:FREQ=" + f.Recurrence.ToString().ToUpperInvariant()
                        + (f.Recurrence == RecurrenceType.Daily ? "" : Part("INTERVAL", f.RecurrenceParam1))
                        + (f.Recurrence == RecurrenceType.Monthly ? Part("BYMONTHDAY", f.RecurrenceParam2) : "");
                case RecurrenceType.Weekly:
                    // This reverses the weekly mapping of Parse: "1,3" becomes "MO,WE".
                    string days = string.IsNullOrEmpty(f.RecurrenceParam2) ? null : string.Join(",", f.RecurrenceParam2.Split(',').Select(d => dayCodes[int.Parse(d) - 1]));
                    return "RRULE:FREQ=WEEKLY" + Part("INTERVAL", f.RecurrenceParam1) + Part("BYDAY", days);
                case RecurrenceType.WorkDays:
                    return "RRULE:FREQ=DAILY;BYDAY=" + workDayList;
                case RecurrenceType.Yearly:
                    return "RRULE:FREQ=YEARLY" + Part("BYMONTH", f.RecurrenceParam1) + Part("BYMONTHDAY", f.RecurrenceParam2);
                default:
                    // OneTime, MultipleItems and CustomFrequency end here.
                    throw new NotSupportedException(f.Recurrence + " has no recurrence rule");
            }
        }

        /// <summary>
        /// A null or empty parameter leaves its key out entirely, so an unset Param2 writes no
        /// BYDAY or BYMONTHDAY.
        /// </summary>
        private static string Part(string key, string value) => string.IsNullOrEmpty(value) ? "" : ";" + key + "=" + value;

        private static bool IsNumber(string value, int min, int max) => value == null || (int.TryParse(value, out int n) && n >= min && n <= max);
    }
}
