/*
 * Checks WorkCalendar's arithmetic over its two weekday periods, and how a
 * ProjectSchedulingModel's BaseCalendars list refuses to take in or let go of calendars. It also
 * checks the converter that turns calendar names into calendar objects. The arithmetic tests share
 * one base calendar, and each ownership test builds its own model.
 */
using System;
using ILOG.Controls.Gantt.Data;
using Xunit;

public class CalendarTests
{
    // Monday 4 January 2027
    static DateTime At(int day, double hour) => new DateTime(2027, 1, 4).AddDays(day).AddHours(hour);

    /// <summary>
    /// A base calendar with no BaseCalendar; xUnit builds a new instance of the class for each
    /// test, so nothing carries over between facts.
    /// </summary>
    readonly WorkCalendar calendar = new WorkCalendar("Standard");

    [Fact]
    public void WorkDurationsCrossLunchNightsAndWeekends()
    {
        // From Friday 11:00, 8 hours take 1 to 12:00 and 4 to 17:00, skip the weekend, then take 3
        // on Monday, ending at 11:00 (1+4+3=8).
        Assert.Equal(At(0, 11), calendar.AddWorkDuration(At(-3, 11), TimeSpan.FromHours(8)));
        Assert.Equal(At(-3, 11), calendar.RemoveWorkDuration(At(0, 11), TimeSpan.FromHours(8)));
        // A negative duration goes through RemoveWorkDuration, so it lands where the removal just
        // above does.
        Assert.Equal(At(-3, 11), calendar.AddWorkDuration(At(0, 11), TimeSpan.FromHours(-8)));
        // Work that exactly fills the day ends at 17:00, the end of the last period, not at 08:00
        // the next working day.
        Assert.Equal(At(0, 17), calendar.AddWorkDuration(At(0, 8), TimeSpan.FromHours(8)));
        // Sixteen hours back from Tuesday 17:00 fill Tuesday and Monday and stop at Monday's 08:00
        // start.
        Assert.Equal(At(0, 8), calendar.RemoveWorkDuration(At(1, 17), TimeSpan.FromHours(16)));
        Assert.Equal(At(-2, 10), calendar.AddWorkDuration(At(-2, 10), TimeSpan.Zero));
        // The Friday 11:00 to Monday 11:00 span holds the same 8 working hours as the addition
        // above, and swapping the bounds gives the negative.
        Assert.Equal(TimeSpan.FromHours(8), calendar.WorkBetween(At(-3, 11), At(0, 11)));
        Assert.Equal(TimeSpan.FromHours(-8), calendar.WorkBetween(At(0, 11), At(-3, 11)));
    }

    [Fact]
    public void WorkingTimeBoundaries()
    {
        // 12:00 ends the morning period and is not working time, so it moves to 13:00, while 13:00
        // itself is kept.
        Assert.Equal(At(0, 13), calendar.NextWorkingTime(At(0, 12)));
        Assert.Equal(At(0, 13), calendar.NextWorkingTime(At(0, 13)));
        // Friday 17:00 and Saturday 10:00 both move to Monday's 08:00 start.
        Assert.Equal(At(0, 8), calendar.NextWorkingTime(At(-3, 17)));
        Assert.Equal(At(0, 8), calendar.NextWorkingTime(At(-2, 10)));
        // A time is kept when work ends just before it: 12:00 stays, and 13:00 falls back to
        // 12:00.
        Assert.Equal(At(0, 12), calendar.PreviousWorkingTime(At(0, 12)));
        Assert.Equal(At(0, 12), calendar.PreviousWorkingTime(At(0, 13)));
        Assert.Equal(At(0, 17), calendar.PreviousWorkingTime(At(0, 17)));
        // Saturday falls back to Friday 17:00, and Wednesday 08:00 falls back to Tuesday 17:00,
        // because no work comes before 08:00 on the same day.
        Assert.Equal(At(-3, 17), calendar.PreviousWorkingTime(At(-2, 10)));
        Assert.Equal(At(1, 17), calendar.PreviousWorkingTime(At(2, 8)));
    }

    [Fact]
    public void BaseCalendarsHoldOnlyUnusedBaseCalendarsBesideTheProjectOne()
    {
        var model = new ProjectSchedulingModel();
        var night = new WorkCalendar("Night");
        model.BaseCalendars.Add(night);
        model.Resources.Add(new SchedulingResource { Name = "r" });
        // The list refuses a calendar that has a BaseCalendar, and it will not give up the model's
        // own Calendar.
        Assert.Throws<ArgumentException>(() => model.BaseCalendars.Add(new WorkCalendar("Mine", night)));
        Assert.Throws<ArgumentException>(() => model.BaseCalendars.Remove(model.Calendar));
        Assert.True(model.BaseCalendars.Remove(night));
        // Once Night is removed, only the model's Calendar is left.
        Assert.Same(model.Calendar, Assert.Single(model.BaseCalendars));
    }

    [Fact]
    public void CalendarsInUseCannotLeave()
    {
        var model = new ProjectSchedulingModel();
        var night = new WorkCalendar("Night");
        var weekend = new WorkCalendar("Weekend");
        model.BaseCalendars.Add(night);
        model.BaseCalendars.Add(weekend);
        // The resource's calendar is based on Night and the activity uses Weekend directly, so
        // both are in use.
        model.Resources.Add(new SchedulingResource { Name = "r", Calendar = new WorkCalendar("r", night) });
        model.Activities.Add(new SchedulingActivity { Calendar = weekend });

        Assert.Throws<ArgumentException>(() => model.BaseCalendars.Remove(night));
        Assert.Throws<ArgumentException>(() => model.BaseCalendars.Remove(weekend));
        // Replacing an entry and clearing the list are refused too, and the order of the list
        // stays as it was.
        Assert.Throws<ArgumentException>(() => model.BaseCalendars[0] = new WorkCalendar("Other"));
        Assert.Throws<ArgumentException>(() => model.BaseCalendars.Clear());
        Assert.Equal(new[] { model.Calendar, night, weekend }, model.BaseCalendars);
    }

    [Fact]
    public void CalendarNamesConvertThroughTheModel()
    {
        var model = new ProjectSchedulingModel();
        var night = new WorkCalendar("Night");
        model.BaseCalendars.Add(night);
        var activity = new SchedulingActivity();
        model.Activities.Add(activity);

        // Context.Of returns the converter named by the property's TypeConverter attribute.
        var converter = Context.Of(activity, "Calendar");
        // An activity that works on the model's calendar shows no name.
        Assert.Equal("", converter.ConvertTo(new Context(activity), null, activity.Calendar, typeof(string)));
        // A name resolves to the calendar object held by the activity's model.
        Assert.Same(night, converter.ConvertFrom(new Context(activity), null, "Night"));
        // Printing a calendar needs no context, because the name comes from the calendar itself.
        Assert.Equal("Night", converter.ConvertTo(night, typeof(string)));
        // The model's own calendar resolves when the model itself is the context instance.
        Assert.Same(model.Calendar, Context.Of(model, "Calendar").ConvertFrom(new Context(model), null, "Standard"));
        // Lower-case "night" matches nothing and throws NotSupportedException, so name matching is
        // case sensitive.
        Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(new Context(activity), null, "night"));
    }
}
