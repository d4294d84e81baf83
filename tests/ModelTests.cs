/*
 * Exercises the collections of both Gantt models. Removing an activity or resource takes its
 * constraints and reservations with it and clears both ends of each. Removing children or a whole
 * hierarchy detaches parents from children. The collections forward item property changes after
 * the item's own handlers and wrap scheduler runs in property change sessions that nest. A handler
 * removed while an event is being raised is not called.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using ILOG.Controls.Gantt.Data;
using Xunit;

public class ModelTests
{
    [Fact]
    public void SimpleModelRemovalsCascadeToLinksAndChildren()
    {
        var model = new SimpleGanttModel();
        var parent = new SimpleActivity { Name = "parent" };
        var child = new SimpleActivity { Name = "child", Parent = parent };
        var other = new SimpleActivity { Name = "other" };
        var team = new SimpleResource { Name = "team" };
        var member = new SimpleResource { Name = "member", Parent = team };
        foreach (var a in new[] { parent, child, other })
            model.Activities.Add(a);
        model.Resources.Add(team);
        model.Resources.Add(member);
        // Setting both ends puts the link in child.FromConstraints and other.ToConstraints, as the
        // asserts below show.
        var link = new SimpleConstraint { FromActivity = child, ToActivity = other };
        var onOther = new SimpleReservation { Activity = other, Resource = team };
        var onChild = new SimpleReservation { Activity = child, Resource = member };
        model.Constraints.Add(link);
        model.Reservations.Add(onOther);
        model.Reservations.Add(onChild);
        Assert.Same(link, child.FromConstraints.Single());
        Assert.Same(link, other.ToConstraints.Single());
        Assert.Same(onOther, team.Reservations.Single());

        // Removing other drops the link it ends and the reservation made for it, clearing both
        // sides of each, while onChild, which touches neither, stays.
        model.Activities.Remove(other);
        Assert.Empty(model.Constraints);
        Assert.Null(link.FromActivity);
        Assert.Null(link.ToActivity);
        Assert.Empty(child.FromConstraints);
        Assert.Same(onChild, model.Reservations.Single());
        Assert.Null(onOther.Activity);
        Assert.Null(onOther.Resource);
        Assert.Empty(team.Reservations);

        // RemoveChildren removes member but keeps team; onChild goes with member, and member loses
        // its parent.
        model.RemoveChildren(team);
        Assert.Same(team, model.Resources.Single());
        Assert.Empty(model.Reservations);
        Assert.Empty(child.Reservations);
        Assert.Null(member.Parent);

        // RemoveHierarchy removes parent and child together and unlinks them from each other.
        model.RemoveHierarchy(parent);
        Assert.Empty(model.Activities);
        Assert.Null(child.Parent);
        Assert.Empty(parent.Children);
    }

    [Fact]
    public void SchedulingModelRemovalsCascadeToLinks()
    {
        var model = new ProjectSchedulingModel();
        var parent = new SchedulingActivity();
        var child = new SchedulingActivity { Parent = parent };
        var other = new SchedulingActivity();
        var resource = new SchedulingResource();
        foreach (var a in new[] { parent, child, other })
            model.Activities.Add(a);
        model.Resources.Add(resource);
        var link = new SchedulingConstraint { FromActivity = other, ToActivity = child };
        var onChild = new SchedulingReservation { Activity = child, Resource = resource };
        var onOther = new SchedulingReservation { Activity = other, Resource = resource };
        model.Constraints.Add(link);
        model.Reservations.Add(onChild);
        model.Reservations.Add(onOther);
        // Adding the link to the model sets its GanttModel.
        Assert.Same(model, link.GanttModel);

        // Removing child detaches it from the model and from its parent and removes the link and
        // the reservation that use it, while onOther stays.
        model.Activities.Remove(child);
        Assert.Null(child.GanttModel);
        Assert.Empty(parent.Children);
        Assert.Empty(model.Constraints);
        Assert.Null(link.GanttModel);
        Assert.Null(link.FromActivity);
        Assert.Empty(other.FromConstraints);
        Assert.Same(onOther, model.Reservations.Single());
        Assert.Null(onChild.Resource);

        // Removing the resource also removes the reservation left on it, which clears its Activity
        // and empties other's list.
        model.Resources.Remove(resource);
        Assert.Empty(model.Reservations);
        Assert.Null(onOther.Activity);
        Assert.Empty(other.Reservations);
    }

    [Fact]
    public void ModelKeepsItsItemsThroughAddClearAndReplace()
    {
        var model = new SimpleGanttModel();
        var first = new SimpleActivity();
        var second = new SimpleActivity();
        model.Activities.Add(first);
        model.Activities.Add(second);
        Assert.True(model.IsInModel(first));
        // An item that is already in the collection cannot be added again.
        Assert.Throws<ArgumentException>(() => model.Activities.Add(first));

        var replacement = new SimpleActivity();
        var changes = new List<object>();
        ((INotifyItemPropertyChanged)model.Activities).ItemPropertyChanged += (s, e) => changes.Add(e.Item);
        // Replacing by index takes second out of the model and puts replacement in.
        model.Activities[model.Activities.IndexOf(second)] = replacement;
        Assert.False(model.IsInModel(second));
        Assert.True(model.IsInModel(replacement));
        // Only the change on replacement is forwarded, so the collection no longer forwards
        // changes from second.
        second.Name = "gone";
        replacement.Name = "here";
        Assert.Equal(new object[] { replacement }, changes);

        var link = new SimpleConstraint { FromActivity = first, ToActivity = replacement };
        model.Constraints.Add(link);
        // Clear takes out every activity, and the link between first and replacement goes with
        // them.
        model.Activities.Clear();
        Assert.False(model.IsInModel(first));
        Assert.False(model.IsInModel(replacement));
        Assert.Empty(model.Constraints);
        Assert.Null(link.FromActivity);
    }

    [Fact]
    public void ItemChangesReachTheCollectionAfterTheItemsOwnHandlers()
    {
        var model = new ProjectSchedulingModel();
        var activity = new SchedulingActivity();
        model.Activities.Add(activity);
        var log = new List<string>();
        activity.PropertyChanged += (s, e) => log.Add("item " + e.PropertyName);
        var activities = (INotifyItemPropertyChanged)model.Activities;
        activities.ItemPropertyChanged += (s, e) => log.Add("collection " + e.PropertyName + " " + (e.Item == activity));

        activity.Name = "a";
        // The item's own handler runs first, then the collection's, and e.Item is the changed
        // activity.
        Assert.Equal(new[] { "item Name", "collection Name True" }, log);

        var sessions = new List<string>();
        activities.PropertyChangeSessionStarted += (s, e) => sessions.Add("started");
        activities.PropertyChangeSessionFinished += (s, e) => sessions.Add("finished");
        // Setting Duration directly opens no session, because only the four entries from the two
        // calls below are logged.
        activity.Duration = TimeSpan.FromHours(8);
        // Any change forwarded during the scheduler calls must arrive while
        // InPropertyChangeSession is true.
        activities.ItemPropertyChanged += (s, e) => Assert.True(activities.InPropertyChangeSession);
        model.ComputeCriticalPath();
        model.LevelResources();
        // ComputeCriticalPath and LevelResources each open and close exactly one session.
        Assert.Equal(new[] { "started", "finished", "started", "finished" }, sessions);
    }

    [Fact]
    public void SessionsNestAndCloseOnce()
    {
        var model = new ProjectSchedulingModel();
        var activities = (INotifyItemPropertyChanged)model.Activities;
        int started = 0, finished = 0;
        activities.PropertyChangeSessionStarted += (s, e) =>
        {
            // The first Started handler calls ComputeCriticalPath again while the session is open,
            // and the nested call raises neither event again.
            if (started++ == 0)
                model.ComputeCriticalPath();
        };
        activities.PropertyChangeSessionFinished += (s, e) => finished++;
        model.ComputeCriticalPath();
        Assert.Equal(1, started);
        Assert.Equal(1, finished);
        // There is one start and one finish in all, and the session is closed afterward.
        Assert.False(activities.InPropertyChangeSession);
    }

    [Fact]
    public void HierarchyFollowsParent()
    {
        var root = new SimpleActivity();
        var branch = new SimpleActivity { Parent = root };
        var leaf = new SimpleActivity { Parent = branch };
        var other = new SimpleActivity { Parent = root };
        // AllChildren lists depth first, giving branch, then its leaf, then other; an item is not
        // its own ancestor.
        Assert.Equal(new[] { branch, leaf, other }, root.AllChildren);
        Assert.True(root.IsAnAncestorOf(leaf));
        Assert.False(leaf.IsAnAncestorOf(root));
        Assert.False(root.IsAnAncestorOf(root));

        var changes = 0;
        ((INotifyCollectionChanged)other.Children).CollectionChanged += (s, e) => changes++;
        // Moving leaf raises one change on other.Children and takes leaf out of branch, and
        // AllChildren now lists leaf after other.
        leaf.Parent = other;
        Assert.Equal(1, changes);
        Assert.Empty(branch.Children);
        Assert.Same(leaf, other.Children.Single());
        Assert.Equal(new[] { branch, other, leaf }, root.AllChildren);
        Assert.False(branch.IsAnAncestorOf(leaf));
    }

    [Fact]
    public void HandlerRemovedDuringDispatchIsSkipped()
    {
        var activity = new SimpleActivity();
        var calls = new List<string>();
        bool remove = true;
        PropertyChangedEventHandler second = (s, e) => calls.Add("second");
        activity.PropertyChanged += (s, e) =>
        {
            calls.Add("first");
            // The first handler unsubscribes second during the same Name change, and second is
            // then not called for that change.
            if (remove)
                activity.PropertyChanged -= second;
        };
        activity.PropertyChanged += second;
        activity.Name = "a";
        Assert.Equal(new[] { "first" }, calls);

        remove = false;
        // Once subscribed again and left alone, second runs after first, in subscription order.
        activity.PropertyChanged += second;
        activity.Name = "b";
        Assert.Equal(new[] { "first", "first", "second" }, calls);
    }
}
