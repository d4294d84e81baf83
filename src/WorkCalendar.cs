using System;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// A working time calendar: Monday to Friday, 08:00-12:00 and 13:00-17:00. A base calendar
    /// stands alone; a calendar based on another one (a resource's) works as its base.
    /// </summary>
    public class WorkCalendar
    {
        /// <summary>
        /// The working periods of a working day, as times of day.
        /// </summary>
        static readonly TimeSpan[] PeriodStarts = { TimeSpan.FromHours(8), TimeSpan.FromHours(13) };
        static readonly TimeSpan[] PeriodEnds = { TimeSpan.FromHours(12), TimeSpan.FromHours(17) };

        /// <summary>
        /// Creates a base calendar.
        /// </summary>
        public WorkCalendar(string calendarName)
            : this(calendarName, null)
        {
        }

        /// <summary>
        /// Creates a calendar based on <paramref name="baseCalendar"/>.
        /// </summary>
        public WorkCalendar(string calendarName, WorkCalendar baseCalendar)
        {
            CalendarName = calendarName;
            BaseCalendar = baseCalendar;
        }

        public string CalendarName { get; private set; }

        /// <summary>
        /// The calendar this one is based on; null for a base calendar.
        /// </summary>
        public WorkCalendar BaseCalendar { get; private set; }

        public bool IsBaseCalendar
        {
            get { return BaseCalendar == null; }
        }

        static bool IsWorkingDay(DateTime day)
        {
            return day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday;
        }

        /// <summary>
        /// The time itself when it is working time, else the start of the next working period.
        /// </summary>
        public DateTime NextWorkingTime(DateTime time)
        {
            for (DateTime day = time.Date; ; day = day.AddDays(1))
            {
                if (!IsWorkingDay(day))
                    continue;
                for (int i = 0; i < PeriodStarts.Length; i++)
                {
                    if (time < day + PeriodEnds[i])
                        return TimeUtil.Max(time, day + PeriodStarts[i]);
                }
            }
        }

        /// <summary>
        /// The time itself when just before it is working time, else the end of the previous
        /// working period.
        /// </summary>
        public DateTime PreviousWorkingTime(DateTime time)
        {
            for (DateTime day = time.Date; ; day = day.AddDays(-1))
            {
                if (!IsWorkingDay(day))
                    continue;
                for (int i = PeriodStarts.Length - 1; i >= 0; i--)
                {
                    if (time > day + PeriodStarts[i])
                        return TimeUtil.Min(time, day + PeriodEnds[i]);
                }
            }
        }

        /// <summary>
        /// The time at which <paramref name="duration"/> of work is done from
        /// <paramref name="time"/>; work that fills a period ends at its end. A negative duration
        /// is removed.
        /// </summary>
        public DateTime AddWorkDuration(DateTime time, TimeSpan duration)
        {
            if (duration < TimeSpan.Zero)
                return RemoveWorkDuration(time, -duration);
            if (duration == TimeSpan.Zero)
                return time;
            for (DateTime day = time.Date; ; day = day.AddDays(1))
            {
                if (!IsWorkingDay(day))
                    continue;
                for (int i = 0; i < PeriodStarts.Length; i++)
                {
                    DateTime start = TimeUtil.Max(time, day + PeriodStarts[i]);
                    TimeSpan available = day + PeriodEnds[i] - start;
                    if (available <= TimeSpan.Zero)
                        continue;
                    if (duration <= available)
                        return start + duration;
                    duration -= available;
                }
            }
        }

        /// <summary>
        /// The time from which <paramref name="duration"/> of work ends at <paramref name="time"/>;
        /// work that fills a period starts at its start. A negative duration is added.
        /// </summary>
        public DateTime RemoveWorkDuration(DateTime time, TimeSpan duration)
        {
            if (duration < TimeSpan.Zero)
                return AddWorkDuration(time, -duration);
            if (duration == TimeSpan.Zero)
                return time;
            for (DateTime day = time.Date; ; day = day.AddDays(-1))
            {
                if (!IsWorkingDay(day))
                    continue;
                for (int i = PeriodStarts.Length - 1; i >= 0; i--)
                {
                    DateTime end = TimeUtil.Min(time, day + PeriodEnds[i]);
                    TimeSpan available = end - (day + PeriodStarts[i]);
                    if (available <= TimeSpan.Zero)
                        continue;
                    if (duration <= available)
                        return end - duration;
                    duration -= available;
                }
            }
        }

        /// <summary>
        /// The working time from <paramref name="start"/> to <paramref name="end"/>, negative when
        /// end is before start.
        /// </summary>
        public TimeSpan WorkBetween(DateTime start, DateTime end)
        {
            if (end < start)
                return -WorkBetween(end, start);
            TimeSpan work = TimeSpan.Zero;
            for (DateTime day = start.Date; day < end; day = day.AddDays(1))
            {
                if (!IsWorkingDay(day))
                    continue;
                for (int i = 0; i < PeriodStarts.Length; i++)
                {
                    TimeSpan part = TimeUtil.Min(end, day + PeriodEnds[i]) - TimeUtil.Max(start, day + PeriodStarts[i]);
                    if (part > TimeSpan.Zero)
                        work += part;
                }
            }
            return work;
        }
    }
}
