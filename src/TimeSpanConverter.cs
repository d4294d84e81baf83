using System;
using System.Globalization;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Reads and writes work durations as text: a number in the culture followed by a unit, m
    /// (minutes), h (hours), d (days), w (weeks) or mo (months). A bare number is in days.
    /// </summary>
    internal static class TimeSpanConverter
    {
        public const double DefaultMinutesPerDay = 480;
        public const double DefaultMinutesPerWeek = 2400;
        public const double DefaultDaysPerMonth = 20;

        /// <summary>
        /// From the largest unit to the smallest, so printing takes the largest whole one.
        /// </summary>
        static readonly string[] Units = { "mo", "w", "d", "h", "m" };

        static double[] UnitMinutes(double minPerDay, double minPerWeek, double daysPerMonth)
        {
            return new double[] { daysPerMonth * minPerDay, minPerWeek, minPerDay, 60, 1 };
        }

        /// <summary>
        /// Text that is not a number with a known unit throws FormatException.
        /// </summary>
        public static TimeSpan ParsePrettyTimeSpan(string s, CultureInfo info, double minPerDay, double minPerWeek, double daysPerMonth)
        {
            s = s.Trim();
            double[] minutes = UnitMinutes(minPerDay, minPerWeek, daysPerMonth);
            for (int i = 0; i < Units.Length; i++)
            {
                if (s.EndsWith(Units[i], StringComparison.Ordinal))
                {
                    return FromMinutes(WorkDurationConverter.GetDoubleFromString(s, Units[i], info) * minutes[i]);
                }
            }
            return FromMinutes(Double.Parse(s, info) * minPerDay);
        }

        /// <summary>
        /// Uses the largest unit in which the span is a whole amount, else minutes with decimals,
        /// so that parsing the text gives the same span back; zero is "0d".
        /// </summary>
        public static string PrettyTimeSpan(TimeSpan ts, CultureInfo info, double minPerDay, double minPerWeek, double daysPerMonth)
        {
            if (ts == TimeSpan.Zero)
            {
                return "0d";
            }
            double[] minutes = UnitMinutes(minPerDay, minPerWeek, daysPerMonth);
            for (int i = 0; ; i++)
            {
                double amount = ts.TotalMinutes / minutes[i];
                if (i == Units.Length - 1 || amount == Math.Floor(amount))
                {
                    return amount.ToString(info) + Units[i];
                }
            }
        }

        static TimeSpan FromMinutes(double minutes)
        {
            return TimeSpan.FromTicks((long)Math.Round(minutes * TimeSpan.TicksPerMinute));
        }
    }
}
