/*
 * Binds the generic model to the simple activity, constraint, resource and reservation classes and
 * keeps their links consistent when items leave the collections. The removal callbacks, which
 * GanttModel runs after each collection change, detach a removed item from its parent or its ends.
 * They also remove from the model every constraint or reservation that still refers to it. The
 * public methods remove a whole subtree by removing every descendant before the node itself.
 */
using System.Collections.Generic;
using System.Linq;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Simple schedule description model.
    /// You may give any type of object for activities and resources,
    /// since they are just activity/resource type descriptors.
    /// 
    /// </summary>
    public class SimpleGanttModel : GanttModel<SimpleActivity, SimpleConstraint, SimpleResource, SimpleReservation>
    {
        #region Callbacks

        protected override void ConstraintsRemoved(IList<SimpleConstraint> constraints)
        {
            base.ConstraintsRemoved(constraints);
            foreach (var c in constraints)
            {
                c.FromActivity = null;
                c.ToActivity = null;
            }
        }

        protected override void ReservationsRemoved(IList<SimpleReservation> reservations)
        {
            base.ReservationsRemoved(reservations);
            foreach (var a in reservations)
            {
                a.Activity = null;
                a.Resource = null;
            }
        }

        protected override void ResourcesRemoved(IList<SimpleResource> resources)
        {
            base.ResourcesRemoved(resources);
            foreach (var r in resources)
            {
                r.Parent = null;
                // The loop walks a copy, so changes to r.Reservations made while reservations
                // leave the model cannot disturb the enumeration.
                foreach (var a in r.Reservations.ToArray())
                {
                    Reservations.Remove(a);
                }
            }
        }

        // remove all children propagation
        // notice that the Remove method of the collection will set the parent property to null.
        protected override void ActivitiesRemoved(IList<SimpleActivity> activities)
        {
            base.ActivitiesRemoved(activities);
            foreach (var t in activities)
            {
                t.Parent = null;
                // Both constraint lists are copied into one list before any removal. Each
                // Constraints.Remove runs ConstraintsRemoved, which clears the constraint's ends.
                List<SimpleConstraint> constraints = new List<SimpleConstraint>(t.FromConstraints);
                constraints.AddRange(t.ToConstraints);
                foreach (var c in constraints)
                {
                    Constraints.Remove(c);
                }
                foreach (var a in t.Reservations.ToArray())
                {
                    Reservations.Remove(a);
                }
            }
        }
        #endregion

        #region API

        public void RemoveHierarchy(SimpleActivity activity)
        {
            // Descendants are removed first, then the activity itself. Each removal runs
            // ActivitiesRemoved, which drops that activity's constraints and reservations as well.
            RemoveChildren(activity);
            Activities.Remove(activity);
        }

        public void RemoveChildren(SimpleActivity activity)
        {
            // AllChildren is flattened lazily from the live Children lists. ToList fixes the set
            // of descendants before the removals start changing those lists by resetting each
            // descendant's Parent.
            foreach (SimpleActivity act in activity.AllChildren.ToList())
            {
                Activities.Remove(act);
            }
        }

        public void RemoveHierarchy(SimpleResource resource)
        {
            RemoveChildren(resource);
            Resources.Remove(resource);
        }
        public void RemoveChildren(SimpleResource resource)
        {
            foreach (SimpleResource res in resource.AllChildren.ToList())
            {
                Resources.Remove(res);
            }
        }
        #endregion
    }
}
