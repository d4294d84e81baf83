using System;
using ILOG.Controls.Gantt.Data;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void Runs()
    {
        var m = new ProjectSchedulingModel();
        m.Activities.Add(new SchedulingActivity { Duration = TimeSpan.FromHours(8) });
        m.ComputeCriticalPath();
        Assert.Equal(typeof(GanttChartExtensions).Assembly.GetManifestResourceNames().Length, 4);
    }
}
