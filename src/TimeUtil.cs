using System;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Date and duration comparisons used by the scheduler.
    /// </summary>
    internal static class TimeUtil
    {
        public static DateTime Max(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }

        public static DateTime Min(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }

        public static TimeSpan Min(TimeSpan a, TimeSpan b)
        {
            return a < b ? a : b;
        }
    }
}
