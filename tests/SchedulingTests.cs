/*
 * Tests a project scheduling model with xUnit. Each test uses small helpers to build activities,
 * links and resource reservations in a fresh model, then runs critical-path computation or
 * resource leveling and checks the resulting dates, slacks and flags. The helpers register each
 * object with the model as they create it, so model.Activities keeps creation order. The expected
 * times imply working hours of 08:00–12:00 and 13:00–17:00 on each day counted from the start
 * date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ILOG.Controls.Gantt.Data;
using Xunit;

public class SchedulingTests
{
    // Monday 4 January 2027, 08:00 and so on; a day is 8 hours of work.
    static DateTime At(int day, int hour) => new DateTime(2027, 1, 4).AddDays(day).AddHours(hour);
    /// <summary>
    /// Eight working hours, so slack checks read in days; for example, 3 * Day is 24 hours.
    /// </summary>
    static readonly TimeSpan Day = TimeSpan.FromHours(8);

    /// <summary>
    /// xUnit builds a new instance for each test, so no test sees another's activities. StartDate
    /// is midnight, but the first activity starts at 08:00.
    /// </summary>
    readonly ProjectSchedulingModel model = new ProjectSchedulingModel { StartDate = new DateTime(2027, 1, 4) };

    SchedulingActivity Activity(double hours, SchedulingActivity parent = null)
    {
        var activity = new SchedulingActivity { Duration = TimeSpan.FromHours(hours), Parent = parent };
        model.Activities.Add(activity);
        return activity;
    }

    SchedulingConstraint Link(SchedulingActivity from, SchedulingActivity to, ConstraintType type = ConstraintType.EndToStart)
    {
        var constraint = new SchedulingConstraint { FromActivity = from, ToActivity = to, Type = type };
        model.Constraints.Add(constraint);
        return constraint;
    }

    /// <summary>
    /// Each reservation keeps its default Units; the leveling failure test raises one of them to 2.
    /// </summary>
    SchedulingResource Resource(params SchedulingActivity[] activities)
    {
        var resource = new SchedulingResource();
        model.Resources.Add(resource);
        foreach (var activity in activities)
            model.Reservations.Add(new SchedulingReservation { Activity = activity, Resource = resource });
        return resource;
    }

    static void AssertDates(SchedulingActivity activity, DateTime start, DateTime end)
    {
        Assert.Equal(start, activity.StartTime);
        Assert.Equal(end, activity.EndTime);
    }

    [Fact]
    public void CriticalPathSetsDatesSlacksAndTheCriticalChain()
    {
        // first takes 16 hours, At(0,8) to At(1,17). Both successors then start At(2,8), and only
        // the 8-hour branch reaches end, the zero-length finish.
        var first = Activity(16);
        var longer = Activity(8);
        var shorter = Activity(4);
        var end = Activity(0);
        Link(first, longer);
        Link(first, shorter);
        Link(longer, end);
        model.ComputeCriticalPath();

        AssertDates(first, At(0, 8), At(1, 17));
        AssertDates(longer, At(2, 8), At(2, 17));
        AssertDates(shorter, At(2, 8), At(2, 12));
        AssertDates(end, At(2, 17), At(2, 17));
        Assert.Equal(At(2, 17), model.EndDate);
        Assert.Equal(new[] { true, true, false, true }, model.Activities.Select(a => a.IsCritical));
        // shorter must finish by the project end At(2,17). Its late start is 4 working hours
        // earlier, At(2,13), because 12–13 is not worked. It finishes early at At(2,12), which
        // gives 4 hours of slack. Free slack is the same because it has no successor.
        Assert.Equal(TimeSpan.FromHours(4), shorter.TotalSlack);
        Assert.Equal(TimeSpan.FromHours(4), shorter.FreeSlack);
        Assert.Equal(At(2, 13), shorter.LateStart);
        Assert.Equal(At(2, 12), shorter.EarlyFinish);
    }

    [Fact]
    public void CycleThrowsAndTheMendedModelRuns()
    {
        var a = Activity(8);
        var b = Activity(8);
        Link(a, b);
        var back = Link(b, a);
        // After the throw the Activities collection must not be left in a property-change session,
        // or the following run would not behave normally.
        var e = Assert.Throws<Exception>(() => model.ComputeCriticalPath());
        Assert.Equal("Cyclic constraint path detected.", e.Message);
        Assert.False(((INotifyItemPropertyChanged)model.Activities).InPropertyChangeSession);

        model.Constraints.Remove(back);
        model.ComputeCriticalPath();
        AssertDates(b, At(1, 8), At(1, 17));
    }

    [Fact]
    public void EachLinkTypeAppliesItsLag()
    {
        var predecessor = Activity(16);
        var endToStart = Activity(8);
        var startToStart = Activity(4);
        var endToEnd = Activity(4);
        var startToEnd = Activity(4);
        // In the default format a lag of 1 adds one working day. Without it, endToStart would
        // start At(2,8).
        Link(predecessor, endToStart).Lag = 1;
        var ss = Link(predecessor, startToStart, ConstraintType.StartToStart);
        // An elapsed lag of one day counts calendar time from the predecessor's start At(0,8),
        // which gives At(1,8).
        ss.LagFormat = LagFormat.EllapsedDuration;
        ss.Lag = 1;
        var ee = Link(predecessor, endToEnd, ConstraintType.EndToEnd);
        // 50 percent of the predecessor's 16 hours is 8 working hours after At(1,17), so endToEnd
        // finishes At(2,17).
        ee.LagFormat = LagFormat.Percentage;
        ee.Lag = 50;
        var se = Link(predecessor, startToEnd, ConstraintType.StartToEnd);
        // 50 percent elapsed adds 8 clock hours to At(0,8), which gives a finish of At(0,16).
        // Counting 4 working hours back from there skips lunch and gives a start of At(0,11).
        se.LagFormat = LagFormat.EllapsedPercentage;
        se.Lag = 50;
        model.ComputeCriticalPath();

        AssertDates(endToStart, At(3, 8), At(3, 17));
        AssertDates(startToStart, At(1, 8), At(1, 12));
        AssertDates(endToEnd, At(2, 13), At(2, 17));
        AssertDates(startToEnd, At(0, 11), At(0, 16));
        Assert.True(predecessor.IsCritical);
        Assert.Equal(At(1, 17), predecessor.LateFinish);
    }

    [Fact]
    public void MilestoneKeepsItsExactTime()
    {
        var morning = Activity(4);
        var milestone = Activity(0);
        var task = Activity(4);
        Link(morning, milestone);
        Link(morning, task);
        model.ComputeCriticalPath();
        // The milestone stays at 12:00 instead of moving to the next working hour. The 4-hour task
        // on the same predecessor starts at 13:00.
        AssertDates(milestone, At(0, 12), At(0, 12));
        Assert.True(milestone.IsMilestone);
        AssertDates(task, At(0, 13), At(0, 17));
    }

    [Fact]
    public void SummarySpansChildrenWhoInheritItsConstraints()
    {
        var before = Activity(8);
        // A zero duration is used here because the summary's dates come from its children (set
        // through Parent), not from its own Duration.
        var summary = Activity(0);
        var longChild = Activity(8, summary);
        var shortChild = Activity(4, summary);
        var after = Activity(8);
        Link(before, summary);
        Link(summary, after);
        model.ComputeCriticalPath();

        Assert.True(summary.IsSummary);
        // The children start At(1,8) because they inherit the before-to-summary link, even though
        // neither child is linked directly.
        AssertDates(longChild, At(1, 8), At(1, 17));
        AssertDates(shortChild, At(1, 8), At(1, 12));
        AssertDates(summary, At(1, 8), At(1, 17));
        AssertDates(after, At(2, 8), At(2, 17));
        // The summary ends when the long child ends, so the short child can slip 4 hours.
        Assert.Equal(TimeSpan.FromHours(4), shortChild.TotalSlack);
        Assert.True(longChild.IsCritical);
    }

    [Fact]
    public void DateConstraintsBoundTheDates()
    {
        // Each tuple holds the constraint type, its date, the expected start and the expected end.
        // The predecessor alone would put each activity at At(2,8), so each case shows the date
        // winning over the link. For example, FinishOn At(4,12) counts 8 working hours back to
        // At(3,13).
        var cases = new[]
        {
            (ActivityConstraintType.StartNoEarlierThan, At(3, 8), At(3, 8), At(3, 17)),
            (ActivityConstraintType.StartNoLaterThan, At(0, 13), At(0, 13), At(1, 12)),
            (ActivityConstraintType.FinishNoEarlierThan, At(3, 17), At(3, 8), At(3, 17)),
            (ActivityConstraintType.FinishNoLaterThan, At(1, 12), At(0, 13), At(1, 12)),
            (ActivityConstraintType.StartOn, At(4, 8), At(4, 8), At(4, 17)),
            (ActivityConstraintType.FinishOn, At(4, 12), At(3, 13), At(4, 12)),
        };
        var predecessor = Activity(16);
        var activities = new List<SchedulingActivity>();
        foreach (var (type, date, start, end) in cases)
        {
            var activity = Activity(8);
            activity.Constraint = type;
            activity.ConstraintDate = date;
            Link(predecessor, activity);
            activities.Add(activity);
        }
        model.ComputeCriticalPath();
        for (int i = 0; i < cases.Length; i++)
            AssertDates(activities[i], cases[i].Item3, cases[i].Item4);
    }

    [Fact]
    public void StartedActivityKeepsItsActualStart()
    {
        var first = Activity(8);
        var started = Activity(8);
        Link(first, started);
        // The recorded actual start overrides the link to first, which ends At(0,17). Eight
        // working hours from 09:00 run to At(1,9).
        started.ActualStartTime = At(0, 9);
        model.ComputeCriticalPath();
        AssertDates(started, At(0, 9), At(1, 9));
        Assert.True(started.IsStarted);
    }

    [Fact]
    public void AsLateAsPossibleSitsAtItsLateDatesAndPushesItsSuccessors()
    {
        var longest = Activity(24);
        var late = Activity(8);
        late.Constraint = ActivityConstraintType.AsLateAsPossible;
        var after = Activity(4);
        Link(late, after);
        model.ComputeCriticalPath();

        // longest sets the project end at At(2,17). after needs 4 hours, so late must finish by
        // At(2,12) and start 8 working hours earlier, At(1,13).
        AssertDates(late, At(1, 13), At(2, 12));
        Assert.Equal(TimeSpan.Zero, late.TotalSlack);
        AssertDates(after, At(2, 13), At(2, 17));
        AssertDates(longest, At(0, 8), At(2, 17));
    }

    [Fact]
    public void SlackAndCriticalityRules()
    {
        var first = Activity(8);
        var second = Activity(8);
        var parallel = Activity(32);
        // done feeds parallel, so that chain runs 40 hours to At(4,17). The first–second chain
        // ends At(1,17), three days earlier.
        var done = Activity(8);
        Link(first, second);
        Link(done, parallel);
        done.WorkComplete = 1;
        model.ComputeCriticalPath();

        Assert.Equal(3 * Day, first.TotalSlack);
        Assert.Equal(TimeSpan.Zero, first.FreeSlack);
        Assert.Equal(3 * Day, second.FreeSlack);
        Assert.False(second.IsCritical);
        // Completed work has no slack, yet it is still not marked critical.
        Assert.Equal(TimeSpan.Zero, done.TotalSlack);
        Assert.False(done.IsCritical);

        model.MultipleCriticalPath = true;
        model.ComputeCriticalPath();
        Assert.True(second.IsCritical);
        Assert.True(first.IsCritical);

        model.MultipleCriticalPath = false;
        // The threshold is inclusive: second's slack of exactly three days now counts as critical.
        model.CriticalSlackThreshold = 3 * Day;
        model.ComputeCriticalPath();
        Assert.True(second.IsCritical);
    }

    [Fact]
    public void LevelingDelaysByPriorityWithSuccessorsUntilCleared()
    {
        var first = Activity(8);
        var second = Activity(8);
        var firstAfter = Activity(8);
        var secondAfter = Activity(8);
        // A 40-hour unlinked activity fixes the project end at At(4,17), so the slack values below
        // have a fixed reference.
        Activity(40);
        // Only first gets a priority here, and first keeps the resource on day 0 while second is
        // delayed.
        first.Priority = 1;
        Link(first, firstAfter, ConstraintType.StartToStart);
        Link(second, secondAfter, ConstraintType.StartToStart);
        Resource(first, second);
        var progress = new List<float>();
        model.LevelingProgress += (s, e) => progress.Add(e.PercentComplete);

        model.LevelResources();
        AssertDates(first, At(0, 8), At(0, 17));
        AssertDates(second, At(1, 8), At(1, 17));
        // The start-to-start successor moves with the delayed second.
        AssertDates(secondAfter, At(1, 8), At(1, 17));
        Assert.Equal(At(0, 8), second.PreleveledStart);
        Assert.Equal(3 * Day, second.TotalSlack);
        // Free slack is zero because secondAfter starts at the same moment as second.
        Assert.Equal(TimeSpan.Zero, second.FreeSlack);
        Assert.Equal(1f, progress.Last());

        // A second leveling run adds no further delay.
        model.LevelResources();
        AssertDates(second, At(1, 8), At(1, 17));
        AssertDates(secondAfter, At(1, 8), At(1, 17));

        model.ClearLeveling();
        Assert.Equal(TimeSpan.Zero, second.LevelingDelay);
        AssertDates(second, At(0, 8), At(0, 17));
        AssertDates(secondAfter, At(0, 8), At(0, 17));
    }

    [Fact]
    public void ActivityBoundToADateIsNotDelayed()
    {
        var bound = Activity(8);
        bound.Constraint = ActivityConstraintType.StartOn;
        bound.ConstraintDate = At(0, 8);
        var free = Activity(8);
        // Priority 10 still does not let free displace bound; the activity fixed by StartOn keeps
        // its date and free is delayed instead.
        free.Priority = 10;
        Resource(bound, free);
        model.LevelResources();
        AssertDates(bound, At(0, 8), At(0, 17));
        AssertDates(free, At(1, 8), At(1, 17));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void UnresolvableDemandIsReportedAndStopsUnlessSkipped(bool skip)
    {
        var greedy = Activity(8);
        var wait = Activity(16);
        var one = Activity(8);
        var two = Activity(8);
        Link(wait, one);
        Link(wait, two);
        var resource = Resource(greedy, one, two);
        // Requesting 2 units of the single resource cannot be satisfied on day 0, which raises the
        // one CannotResolve event.
        greedy.Reservations.Single().Units = 2;
        var failures = new List<LevelingProgressEventArgs>();
        model.LevelingProgress += (s, e) =>
        {
            // Setting Skip decides whether leveling continues past the unresolvable demand.
            if (e.CannotResolve)
            {
                failures.Add(e);
                e.Skip = skip;
            }
        };
        model.LevelResources();

        var failure = Assert.Single(failures);
        Assert.Same(resource, failure.OverallocatedResource);
        Assert.Equal(At(0, 8), failure.OverallocationDate);
        AssertDates(greedy, At(0, 8), At(0, 17));
        // one and two both start At(2,8) after wait ends. Only when skipping is two delayed to day
        // 3; otherwise the overlap stays.
        AssertDates(two, skip ? At(3, 8) : At(2, 8), skip ? At(3, 17) : At(2, 17));
    }
}
