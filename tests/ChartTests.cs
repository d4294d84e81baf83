using ILOG.Controls.Gantt.Data;
using Xunit;

public class ChartTests
{
    // The chart set-up and the bar label converter need WPF at run time; what loads here is that
    // each template that GanttChartExtensions asks for is in the assembly under its name.
    [Fact]
    public void ChartTemplatesAreEmbeddedUnderTheNamesAskedFor()
    {
        var names = typeof(GanttChartExtensions).Assembly.GetManifestResourceNames();
        foreach (var template in new[] { "ProjectSchedulingModelTemplate", "ProjectSchedulingModelTemplateForScheduleChart",
                                         "SimpleGanttModelTemplate", "SimpleGanttModelTemplateForScheduleChart" })
            Assert.Contains("ILOG.Controls.Gantt.Data." + template + ".xaml", names);
    }
}
