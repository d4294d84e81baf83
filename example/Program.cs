using System;
using ILOG.Controls.Gantt.Data;

// Builds a small project, computes its critical path, then levels its resources.
var model = new ProjectSchedulingModel { StartDate = new DateTime(2027, 1, 4) };

var project = new SchedulingActivity { Name = "Project" };
var design = new SchedulingActivity { Name = "Design", Duration = TimeSpan.FromHours(16), Parent = project };
var build = new SchedulingActivity { Name = "Build", Duration = TimeSpan.FromHours(24), Parent = project };
var docs = new SchedulingActivity { Name = "Docs", Duration = TimeSpan.FromHours(8), Parent = project };
// Test has no parent, so it is not part of the Project summary. It follows Project only through
// the link below.
var test = new SchedulingActivity { Name = "Test", Duration = TimeSpan.FromHours(8) };
var release = new SchedulingActivity { Name = "Release" };
foreach (var activity in new[] { project, design, build, docs, test, release })
    model.Activities.Add(activity);

model.Constraints.Add(new SchedulingConstraint { FromActivity = design, ToActivity = build });
model.Constraints.Add(new SchedulingConstraint { FromActivity = design, ToActivity = docs });
// In the default lag format a lag of 1 is one working day, so Test starts a working day after
// Project ends.
model.Constraints.Add(new SchedulingConstraint { FromActivity = project, ToActivity = test, Lag = 1 });
model.Constraints.Add(new SchedulingConstraint { FromActivity = test, ToActivity = release });

var alice = new SchedulingResource { Name = "Alice" };
var bob = new SchedulingResource { Name = "Bob" };
model.Resources.Add(alice);
model.Resources.Add(bob);
model.Reservations.Add(new SchedulingReservation { Activity = design, Resource = alice });
model.Reservations.Add(new SchedulingReservation { Activity = build, Resource = bob });
model.Reservations.Add(new SchedulingReservation { Activity = docs, Resource = bob });
model.Reservations.Add(new SchedulingReservation { Activity = test, Resource = alice });

model.ComputeCriticalPath();
// This listing is printed before leveling, so the second listing shows only what leveling moved.
Print("Critical path");

model.LevelingProgress += (sender, e) =>
{
    // Skip is left unset here, so, as the tests show, leveling stops at the first overallocation
    // it cannot resolve.
    if (e.CannotResolve)
        Console.WriteLine($"  cannot resolve: {e.OverallocatedResource.Name} at {e.OverallocationDate:g}");
    else
        Console.WriteLine($"  leveling {e.PercentComplete:p0}");
};
model.LevelResources();
Print("After leveling");

void Print(string title)
{
    // With no context the converter prints slack in the default units, where a day is 8 hours.
    var duration = new WorkDurationConverter();
    Console.WriteLine($"{title} (project ends {model.EndDate:ddd yyyy-MM-dd HH:mm})");
    foreach (var a in model.Activities)
        Console.WriteLine($"  {a.Name,-8} {a.StartTime:ddd MM-dd HH:mm} - {a.EndTime:ddd MM-dd HH:mm}  slack {duration.ConvertToInvariantString(a.TotalSlack),-4} {(a.IsCritical ? "critical" : "")}");
}
