/*
 * Checks the text form of work durations. The activity's Duration converter takes minutes per day
 * from the model that holds the activity. Each unit reads and prints back the same span, and
 * numbers follow the culture. The expected values for calls with a null context match 480 minutes
 * a day, 2400 a week and 20 days a month.
 */
using System;
using System.Globalization;
using ILOG.Controls.Gantt.Data;
using Xunit;

public class DurationTests
{
    [Fact]
    public void DurationTextUsesTheModelsWorkingTime()
    {
        var model = new ProjectSchedulingModel();
        var activity = new SchedulingActivity();
        model.Activities.Add(activity);
        var converter = Context.Of(activity, "Duration");
        var context = new Context(activity);

        // With the model's default of 480 minutes a day, 2d is 960 minutes, which is 16 hours.
        Assert.Equal(TimeSpan.FromHours(16), converter.ConvertFrom(context, CultureInfo.InvariantCulture, "2d"));
        Assert.Equal("2d", converter.ConvertTo(context, CultureInfo.InvariantCulture, TimeSpan.FromHours(16), typeof(string)));
        // Changing MinutesPerDay on the model changes this converter's results at once: 1d becomes
        // 600 minutes, which is 10 hours.
        model.MinutesPerDay = 600;
        Assert.Equal(TimeSpan.FromHours(10), converter.ConvertFrom(context, CultureInfo.InvariantCulture, "1d"));
        Assert.Equal("1d", converter.ConvertTo(context, CultureInfo.InvariantCulture, TimeSpan.FromHours(10), typeof(string)));
    }

    [Fact]
    public void EachUnitParsesAndPrintsBackTheSameSpan()
    {
        var invariant = CultureInfo.InvariantCulture;
        // A bare 3 counts as days (3×480=1440 minutes), surrounding spaces are trimmed, and the
        // minus sign is kept.
        var units = new[] { ("30m", 30.0), ("1.5h", 90), ("2d", 960), ("1w", 2400), ("1mo", 9600), ("3", 1440), (" -1d ", -480) };
        foreach (var (text, minutes) in units)
            Assert.Equal(TimeSpan.FromMinutes(minutes), WorkDurationConverter.ParsePrettyTimeSpan(null, text, invariant));

        // 7.5 and 90 minutes are not whole hours, so they print in minutes, while 120 minutes
        // prints as 2h; each printed text parses back to its span.
        var prints = new[] { (0.0, "0d"), (7.5, "7.5m"), (90, "90m"), (120, "2h"), (960, "2d"), (2400, "1w"), (9600, "1mo"), (-480, "-1d") };
        foreach (var (minutes, text) in prints)
        {
            Assert.Equal(text, WorkDurationConverter.PrettyTimeSpan(null, TimeSpan.FromMinutes(minutes), invariant));
            Assert.Equal(TimeSpan.FromMinutes(minutes), WorkDurationConverter.ParsePrettyTimeSpan(null, text, invariant));
        }
    }

    [Fact]
    public void NumbersFollowTheCultureAndBadTextIsRefused()
    {
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        // The comma culture reads 1,5h as 90 minutes and prints 7.5 minutes as 7,5m.
        Assert.Equal(TimeSpan.FromMinutes(90), WorkDurationConverter.ParsePrettyTimeSpan(null, "1,5h", comma));
        Assert.Equal("7,5m", WorkDurationConverter.PrettyTimeSpan(null, TimeSpan.FromMinutes(7.5), comma));
        // An unknown unit and a unit with no number in front both throw FormatException.
        Assert.Throws<FormatException>(() => WorkDurationConverter.ParsePrettyTimeSpan(null, "2x", comma));
        Assert.Throws<FormatException>(() => WorkDurationConverter.ParsePrettyTimeSpan(null, "d", comma));
    }
}
