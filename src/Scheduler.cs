/*
 * Computes a project schedule over a tree of activities linked by constraints. A forward pass sets
 * each activity's early start and finish, and a backward pass from the project end sets its late
 * dates. A last pass copies the chosen dates into each activity's start and end times and derives
 * total slack, free slack and the critical flag. Resource leveling walks forward in time from the
 * earliest activity start. Wherever a work resource's load is above its maximum units, it adds
 * leveling delay to one activity, recomputes only the invalidated part of the forward pass, moves
 * to the next start time, and ends with a full critical path computation. The HashSets and
 * dictionaries are scratch state shared by these passes and are cleared at the start or end of
 * each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Holds no dates of its own beyond the project end: every computed date is written back onto
    /// the activities of the model passed to the constructor.
    /// </summary>
    internal sealed class Scheduler
    {
        /// <summary>
        /// Source of activities, resources, constraints, calendar and options; every pass walks its
        /// Activities collection.
        /// </summary>
        private ProjectSchedulingModel _model;
        /// <summary>
        /// Latest EarlyFinish seen in the current forward pass, starting from the model start date;
        /// read by the backward pass and copied to the model end date by Schedule.
        /// </summary>
        public DateTime _projectEnd;
        /// <summary>
        /// When true, ComputeEarlyStart only recomputes activities in _invalidatedActivities, skips
        /// cycle detection, and writes results straight into StartTime and EndTime.
        /// </summary>
        private bool _partialEarlyStartComputation;
        /// <summary>
        /// Memo sets for the forward and backward passes; each pass clears them before and after it
        /// runs, so a result is reused only within one pass.
        /// </summary>
        private HashSet<SchedulingActivity> _earlyStartComputed = new HashSet<SchedulingActivity>();
        private HashSet<SchedulingActivity> _lateFinishComputed = new HashSet<SchedulingActivity>();
        /// <summary>
        /// Activities on the current forward-pass recursion path; meeting one again means the
        /// constraints form a cycle.
        /// </summary>
        private HashSet<SchedulingActivity> _computed = new HashSet<SchedulingActivity>();
        /// <summary>
        /// Per-activity caches of the activity's own constraints merged with those inherited from
        /// its ancestors; only Init and End clear them, so they must be reset when constraints
        /// change.
        /// </summary>
        private Dictionary<SchedulingActivity, SchedulingConstraint[]> _fromConstraints = new Dictionary<SchedulingActivity, SchedulingConstraint[]>();
        private Dictionary<SchedulingActivity, SchedulingConstraint[]> _toConstraints = new Dictionary<SchedulingActivity, SchedulingConstraint[]>();
        /// <summary>
        /// Pre-order numbers given in InitLeveling, used as the last tie-break when sorting
        /// leveling candidates.
        /// </summary>
        private Dictionary<SchedulingActivity, int> _IDS = new Dictionary<SchedulingActivity, int>();
        /// <summary>
        /// Activities whose early dates are stale after a leveling delay was added; an entry is
        /// removed once it is recomputed in partial mode.
        /// </summary>
        private HashSet<SchedulingActivity> _invalidatedActivities = new HashSet<SchedulingActivity>();
        /// <summary>
        /// Transitive predecessor and successor sets built when leveling starts; each activity's
        /// own descendants are included in both.
        /// </summary>
        private Dictionary<SchedulingActivity, IEnumerable<SchedulingActivity>> _cumulatedPredecessors = new Dictionary<SchedulingActivity, IEnumerable<SchedulingActivity>>();
        private HashSet<SchedulingActivity> _cumulatedPredComputed = new HashSet<SchedulingActivity>();
        private Dictionary<SchedulingActivity, IEnumerable<SchedulingActivity>> _cumulatedSuccessors = new Dictionary<SchedulingActivity, IEnumerable<SchedulingActivity>>();
        /// <summary>
        /// Cache of summed reservation units per activity and resource, valid for one leveling run.
        /// </summary>
        private Dictionary<SchedulingActivity, Dictionary<SchedulingResource, float>> _demands = new Dictionary<SchedulingActivity, Dictionary<SchedulingResource, float>>();

        public Scheduler(ProjectSchedulingModel model)
        {
            _model = model;
        }

        /// <summary>
        /// Model calendar, used to measure working time for slack.
        /// </summary>
        private WorkCalendar Calendar
        {
            get { return _model.Calendar; }
        }

        /// <summary>
        /// Drops the cached constraint lists and the invalidated set, so the next computation reads
        /// constraints afresh from the activities.
        /// </summary>
        internal void Init()
        {
            _fromConstraints.Clear();
            _toConstraints.Clear();
            _invalidatedActivities.Clear();
        }

        /// <summary>
        /// Same cleanup as Init, run after a computation so the caches do not outlive it.
        /// </summary>
        internal void End()
        {
            _fromConstraints.Clear();
            _toConstraints.Clear();
            _invalidatedActivities.Clear();
        }

        /// <summary>
        /// Runs the forward pass, the backward pass and the scheduling pass in that order; each
        /// needs the dates the one before it wrote.
        /// </summary>
        public void ComputeCriticalPath(bool doAsLate)
        {
            // True when any activity has an as-late-as-possible predecessor or child whose dates
            // this pass could not yet take from the late values.
            bool dependsOnAsLate = ComputeEarlyStart(false);
            // The backward pass starts from _projectEnd, which the forward pass has just set.
            ComputeLateFinish();
            if (dependsOnAsLate)
            {
                // A second pass places the activities that follow "as late as possible" ones.
                ComputeEarlyStart(true);
            }
            // Copies early or late dates into start and end times and computes slack from both
            // sets of dates.
            Schedule();
        }

        /// <summary>
        /// Adds or removes the activity from the recursion-path set used for cycle detection.
        /// </summary>
        private void SetComputing(SchedulingActivity activity, bool value)
        {
            if (value)
                _computed.Add(activity);
            else
                _computed.Remove(activity);
        }

        private bool IsComputing(SchedulingActivity activity)
        {
            return _computed.Contains(activity);
        }

        private bool EarlyStartComputed(SchedulingActivity activity)
        {
            return _earlyStartComputed.Contains(activity);
        }

        private void SetEarlyStartComputed(SchedulingActivity activity)
        {
            _earlyStartComputed.Add(activity);
        }

        private bool LateFinishComputed(SchedulingActivity activity)
        {
            return _lateFinishComputed.Contains(activity);
        }

        private void SetLateFinishComputed(SchedulingActivity activity)
        {
            _lateFinishComputed.Add(activity);
        }

        // Outgoing constraints of an activity, including those inherited from its parents.
        private SchedulingConstraint[] GetFromConstraints(SchedulingActivity activity)
        {
            SchedulingConstraint[] result;
            // A cache hit returns the stored array unchanged, even if the activity's constraints
            // changed since it was built.
            if (!_fromConstraints.TryGetValue(activity, out result))
            {
                ICollection<SchedulingConstraint> own = activity.FromConstraints;
                ICollection<SchedulingConstraint> all;
                if (activity.Parent == null)
                {
                    all = own;
                }
                else
                {
                    // Recursing up the parent chain caches each ancestor's merged list too, so
                    // siblings share the work.
                    SchedulingConstraint[] inherited = GetFromConstraints(activity.Parent);
                    if (inherited.Length == 0)
                    {
                        all = own;
                    }
                    else if (own.Count == 0)
                    {
                        all = inherited;
                    }
                    else
                    {
                        // Own constraints come first, then the inherited ones; duplicates are not
                        // removed.
                        SchedulingConstraint[] merged = new SchedulingConstraint[own.Count + inherited.Length];
                        own.CopyTo(merged, 0);
                        inherited.CopyTo(merged, own.Count);
                        all = merged;
                    }
                }
                // ToArray gives a fresh array, so the cache never shares storage with the
                // activity's own collection.
                result = all.ToArray();
                _fromConstraints[activity] = result;
            }
            return result;
        }

        // Incoming constraints of an activity, including those inherited from its parents.
        private SchedulingConstraint[] GetToConstraints(SchedulingActivity activity)
        {
            SchedulingConstraint[] result;
            if (!_toConstraints.TryGetValue(activity, out result))
            {
                ICollection<SchedulingConstraint> own = activity.ToConstraints;
                ICollection<SchedulingConstraint> all;
                if (activity.Parent == null)
                {
                    all = own;
                }
                else
                {
                    // Mirror of GetFromConstraints for incoming links: an activity inherits every
                    // predecessor link of its ancestors.
                    SchedulingConstraint[] inherited = GetToConstraints(activity.Parent);
                    if (inherited.Length == 0)
                    {
                        all = own;
                    }
                    else if (own.Count == 0)
                    {
                        all = inherited;
                    }
                    else
                    {
                        SchedulingConstraint[] merged = new SchedulingConstraint[own.Count + inherited.Length];
                        own.CopyTo(merged, 0);
                        inherited.CopyTo(merged, own.Count);
                        all = merged;
                    }
                }
                result = all.ToArray();
                _toConstraints[activity] = result;
            }
            return result;
        }

        /// <summary>
        /// Full forward pass; returns true if any result relied on an as-late-as-possible activity,
        /// which tells ComputeCriticalPath to run a second pass.
        /// </summary>
        private bool ComputeEarlyStart(bool secondPass)
        {
            _computed.Clear();
            _earlyStartComputed.Clear();
            try
            {
                bool dependsOnAsLate = false;
                // Resetting to the model start makes _projectEnd the latest finish of this pass
                // alone and never earlier than the start date.
                _projectEnd = _model.StartDate;
                foreach (SchedulingActivity activity in _model.Activities)
                {
                    // Only roots are started here; children are reached through their summaries
                    // and predecessors through incoming constraints.
                    if (activity.Parent == null && ComputeEarlyStart(activity, secondPass))
                        dependsOnAsLate = true;
                }
                return dependsOnAsLate;
            }
            finally
            {
                // Clearing in finally leaves the sets empty even when a cycle exception escapes.
                _computed.Clear();
                _earlyStartComputed.Clear();
            }
        }

        /// <summary>
        /// Marks the activity and every ancestor stale, since a summary's dates span its children.
        /// </summary>
        private void InvalidateEarlyStartRec(SchedulingActivity activity)
        {
            while (activity != null)
            {
                _invalidatedActivities.Add(activity);
                activity = activity.Parent;
            }
        }

        /// <summary>
        /// Marks the activity, every transitive successor and all their ancestors stale;
        /// _cumulatedSuccessors must already be built by ComputeSuccessors, or the lookup throws.
        /// </summary>
        private void InvalidateEarlyStart(SchedulingActivity activity)
        {
            if (activity == null)
                return;
            InvalidateEarlyStartRec(activity);
            foreach (SchedulingActivity successor in _cumulatedSuccessors[activity])
            {
                InvalidateEarlyStartRec(successor);
            }
        }

        /// <summary>
        /// Partial forward pass after a leveling delay changed activity; only stale leaf activities
        /// starting at or before time are recomputed now, the rest stay in the invalidated set for
        /// a later step.
        /// </summary>
        private void ReComputeEarlyStart(SchedulingActivity activity, DateTime time)
        {
            try
            {
                _partialEarlyStartComputation = true;
                _earlyStartComputed.Clear();
                InvalidateEarlyStart(activity);
                // A copy is iterated because ComputeEarlyStart removes entries from
                // _invalidatedActivities, and changing a HashSet while enumerating it throws.
                List<SchedulingActivity> invalidated = new List<SchedulingActivity>(_invalidatedActivities);
                foreach (SchedulingActivity item in invalidated)
                {
                    if (!item.IsSummary && item.StartTime <= time)
                        ComputeEarlyStart(item, false);
                }
            }
            finally
            {
                _earlyStartComputed.Clear();
                _partialEarlyStartComputation = false;
            }
        }

        /// <summary>
        /// Computes one activity's early dates after its predecessors and children, memoized per
        /// pass; asLateAsPossible is true on the second pass, where as-late predecessors and
        /// children are read at their late dates.
        /// </summary>
        private bool ComputeEarlyStart(SchedulingActivity activity, bool asLateAsPossible)
        {
            if (EarlyStartComputed(activity))
                return false;
            // In partial mode an activity that is not stale keeps its dates and is only marked
            // done, which stops the recursion at it.
            if (_partialEarlyStartComputation && !_invalidatedActivities.Contains(activity))
            {
                SetEarlyStartComputed(activity);
                return false;
            }

            bool dependsOnAsLate = false;
            // Cycle detection only runs in a full pass; in partial mode IsComputing is never
            // consulted.
            if (!_partialEarlyStartComputation)
            {
                if (IsComputing(activity))
                    throw new Exception("Cyclic constraint path detected.");
                SetComputing(activity, true);
            }

            // MaxValue and MinValue let the first child or constraint set each bound; a summary
            // with no children keeps these extremes.
            DateTime start = DateTime.MaxValue;
            DateTime end = DateTime.MinValue;
            if (activity.IsSummary)
            {
                foreach (SchedulingActivity child in activity.Children)
                {
                    if (ComputeEarlyStart(child, asLateAsPossible))
                        dependsOnAsLate = true;
                    bool childAsLate = child.Constraint == ActivityConstraintType.AsLateAsPossible;
                    dependsOnAsLate = dependsOnAsLate || childAsLate;
                    DateTime childStart, childEnd;
                    // On the second pass an as-late child is taken at its late dates, the same
                    // dates Schedule will give it.
                    if (asLateAsPossible && childAsLate)
                    {
                        childStart = child.LateStart;
                        childEnd = child.LateFinish;
                    }
                    else
                    {
                        childStart = child.LeveledEarlyStart;
                        childEnd = child.EarlyFinish;
                    }
                    if (childStart < start)
                        start = childStart;
                    if (childEnd > end)
                        end = childEnd;
                }
            }
            else
            {
                // Zero duration marks a milestone, which is never moved through NextWorkingTime.
                bool isMilestone = activity.Duration.Ticks == 0L;
                SchedulingConstraint[] constraints = GetToConstraints(activity);

                // Picks the starting bounds before predecessors can push them later; the outer
                // variables keep MaxValue and MinValue only for a type not listed here.
                switch (activity.Constraint)
                {
                    case ActivityConstraintType.AsSoonAsPossible:
                    case ActivityConstraintType.AsLateAsPossible:
                        // Milestones start exactly at the model start date; other activities start
                        // at NextWorkingTime of it, and the end is that start plus the duration in
                        // working time.
                        start = isMilestone ? _model.StartDate : activity.NextWorkingTime(_model.StartDate);
                        end = activity.AddWorkDuration(start, activity.Duration);
                        break;
                    case ActivityConstraintType.FinishNoEarlierThan:
                    case ActivityConstraintType.StartNoEarlierThan:
                    case ActivityConstraintType.FinishOn:
                    case ActivityConstraintType.StartOn:
                        // These types start from MinValue, so the predecessor steps and the
                        // ApplyConstraint calls below set the dates instead of the project start.
                        start = DateTime.MinValue;
                        end = DateTime.MinValue;
                        break;
                    case ActivityConstraintType.FinishNoLaterThan:
                    case ActivityConstraintType.StartNoLaterThan:
                        start = isMilestone ? _model.StartDate : activity.NextWorkingTime(_model.StartDate);
                        end = activity.AddWorkDuration(start, activity.Duration);
                        break;
                }

                // Each incoming link can only push start and end later; the latest bound from all
                // links wins.
                foreach (SchedulingConstraint constraint in constraints)
                {
                    SchedulingActivity predecessor = constraint.FromActivity;
                    if (ComputeEarlyStart(predecessor, asLateAsPossible))
                        dependsOnAsLate = true;
                    bool predecessorAsLate = predecessor.Constraint == ActivityConstraintType.AsLateAsPossible;
                    if (predecessorAsLate)
                        dependsOnAsLate = true;

                    // Predecessors placed as late as possible are taken at their late dates.
                    bool useLateDates = asLateAsPossible && predecessorAsLate;
                    DateTime time;
                    switch (constraint.Type)
                    {
                        // For example, if start is 10:00 and the predecessor's finish plus lag
                        // comes out at 12:00, the test below raises start to 12:00, and end
                        // becomes at least 12:00 plus the duration in working time.
                        case ConstraintType.EndToStart:
                            DateTime predecessorEnd = useLateDates ? predecessor.LateFinish : predecessor.EarlyFinish;
                            // Only this link type skips AddLag when the lag is zero; the other
                            // three always call it.
                            time = constraint.Lag != 0d ? constraint.AddLag(predecessorEnd) : predecessorEnd;
                            // Non-milestones are moved by NextWorkingTime; milestones keep the
                            // exact time.
                            time = isMilestone ? time : activity.NextWorkingTime(time);
                            if (time > start)
                                start = time;
                            time = activity.AddWorkDuration(time, activity.Duration);
                            if (time > end)
                                end = time;
                            break;
                        // Start-to-start measures from the predecessor's leveled early start, so
                        // its own leveling delay carries over to this activity.
                        case ConstraintType.StartToStart:
                            time = constraint.AddLag(useLateDates ? predecessor.LateStart : predecessor.LeveledEarlyStart);
                            time = isMilestone ? time : activity.NextWorkingTime(time);
                            start = TimeUtil.Max(start, time);
                            end = TimeUtil.Max(end, activity.AddWorkDuration(time, activity.Duration));
                            break;
                        // End-based links fix the end and derive the start backward by removing
                        // the duration in working time.
                        case ConstraintType.EndToEnd:
                            time = constraint.AddLag(useLateDates ? predecessor.LateFinish : predecessor.EarlyFinish);
                            end = TimeUtil.Max(end, time);
                            start = TimeUtil.Max(start, activity.RemoveWorkDuration(time, activity.Duration));
                            break;
                        case ConstraintType.StartToEnd:
                            time = constraint.AddLag(useLateDates ? predecessor.LateStart : predecessor.LeveledEarlyStart);
                            end = TimeUtil.Max(end, time);
                            start = TimeUtil.Max(start, activity.RemoveWorkDuration(time, activity.Duration));
                            break;
                    }
                }

                // A started activity is pinned to its actual start, replacing every bound found
                // above.
                if (activity.IsStarted)
                {
                    start = activity.ActualStartTime;
                    end = activity.AddWorkDuration(start, activity.Duration);
                }
                // The activity's own date constraint is applied last, after all predecessor
                // bounds.
                start = activity.ApplyConstraintStart(start);
                end = activity.ApplyConstraintEnd(end);

                // When the activity moves later anyway, the leveling delay shrinks accordingly.
                if (_partialEarlyStartComputation && start > activity.EarlyStart && activity.LevelingDelay != TimeSpan.Zero)
                {
                    // For example, a 3-hour delay with a start now 1 hour later becomes 2 hours; a
                    // start 5 hours later gives -2 hours, which is clamped to zero.
                    TimeSpan delay = activity.LevelingDelay - (start - activity.EarlyStart);
                    activity.LevelingDelay = delay.Ticks < 0L ? TimeSpan.Zero : delay;
                }
                // The end must leave room for the delay: work starts at start plus LevelingDelay,
                // and end is at least start plus delay plus the duration in working time.
                end = TimeUtil.Max(end, activity.AddWorkDuration(start + activity.LevelingDelay, activity.Duration));
                end = activity.ApplyConstraintEnd(end);
            }

            // EarlyStart holds the start without the leveling delay; the delay is added only when
            // the end is computed.
            activity.EarlyStart = start;
            activity.EarlyFinish = end;
            // In partial mode the new dates go straight into StartTime and EndTime so the leveling
            // loop sees the moved activity, and it leaves the stale set.
            if (_partialEarlyStartComputation)
            {
                ScheduleActivity(activity, true);
                _invalidatedActivities.Remove(activity);
            }
            // Every computed activity can extend the project end.
            _projectEnd = TimeUtil.Max(_projectEnd, activity.EarlyFinish);
            SetEarlyStartComputed(activity);
            // Leaving the recursion path lets other branches reach this activity without a false
            // cycle error.
            if (!_partialEarlyStartComputation)
                SetComputing(activity, false);
            return dependsOnAsLate;
        }

        /// <summary>
        /// Full backward pass from the roots; clearing in finally leaves no memo entries behind.
        /// </summary>
        private void ComputeLateFinish()
        {
            _lateFinishComputed.Clear();
            try
            {
                foreach (SchedulingActivity activity in _model.Activities)
                {
                    if (activity.Parent == null)
                        ComputeLateFinish(activity);
                }
            }
            finally
            {
                _lateFinishComputed.Clear();
            }
        }

        /// <summary>
        /// Computes one activity's late dates after its successors and children, memoized per pass.
        /// </summary>
        private void ComputeLateFinish(SchedulingActivity activity)
        {
            if (LateFinishComputed(activity))
                return;

            DateTime finish = DateTime.MinValue;
            DateTime start = DateTime.MaxValue;
            if (activity.IsSummary)
            {
                foreach (SchedulingActivity child in activity.Children)
                {
                    ComputeLateFinish(child);
                    // A summary's late window spans its children's: latest child finish and
                    // earliest child start.
                    finish = TimeUtil.Max(child.LateFinish, finish);
                    start = TimeUtil.Min(child.LateStart, start);
                }
            }
            else
            {
                SchedulingConstraint[] constraints = GetFromConstraints(activity);
                bool isMilestone = activity.Duration == TimeSpan.Zero;
                // With MultipleCriticalPath on, an activity with no outgoing links gets its own
                // EarlyFinish as its limit instead of the project end, so each chain's last
                // activity ends its own critical path.
                DateTime limit = _model.MultipleCriticalPath && constraints.Length == 0 ? activity.EarlyFinish : _projectEnd;
                // Milestones start at the limit itself; others start at the limit minus the
                // duration in working time.
                start = isMilestone ? limit : activity.RemoveWorkDuration(limit, activity.Duration);
                finish = limit;

                foreach (SchedulingConstraint constraint in constraints)
                {
                    SchedulingActivity successor = constraint.ToActivity;
                    ComputeLateFinish(successor);
                    DateTime time;
                    switch (constraint.Type)
                    {
                        case ConstraintType.EndToStart:
                            // Successors are read through PreLevelLateStart and
                            // PreLevelLateFinish, not their LateStart and LateFinish; links can
                            // only pull dates earlier.
                            time = constraint.RemoveLag(successor.PreLevelLateStart);
                            // The lag is removed before moving to a working time, the reverse of
                            // the forward pass.
                            time = isMilestone ? time : activity.PreviousWorkingTime(time);
                            finish = TimeUtil.Min(finish, time);
                            start = TimeUtil.Min(start, activity.RemoveWorkDuration(time, activity.Duration));
                            break;
                        case ConstraintType.StartToStart:
                            time = constraint.RemoveLag(successor.PreLevelLateStart);
                            time = isMilestone ? time : activity.PreviousWorkingTime(time);
                            start = TimeUtil.Min(start, time);
                            finish = TimeUtil.Min(finish, activity.AddWorkDuration(time, activity.Duration));
                            break;
                        // End-to-end is the only link type here whose time is not passed through
                        // PreviousWorkingTime.
                        case ConstraintType.EndToEnd:
                            time = constraint.RemoveLag(successor.PreLevelLateFinish);
                            finish = TimeUtil.Min(finish, time);
                            start = TimeUtil.Min(start, activity.RemoveWorkDuration(time, activity.Duration));
                            break;
                        case ConstraintType.StartToEnd:
                            time = constraint.RemoveLag(successor.PreLevelLateFinish);
                            time = isMilestone ? time : activity.PreviousWorkingTime(time);
                            start = TimeUtil.Min(start, time);
                            finish = TimeUtil.Min(finish, activity.AddWorkDuration(time, activity.Duration));
                            break;
                    }
                }

                // A started activity's late start is its actual start; only as-late-as-possible
                // activities get their late finish recomputed from it.
                if (activity.IsStarted)
                {
                    start = activity.ActualStartTime;
                    if (activity.Constraint == ActivityConstraintType.AsLateAsPossible)
                        finish = activity.AddWorkDuration(start, activity.Duration);
                }
                // A finished activity's late finish is its actual end, set before the constraint
                // end is applied.
                if (activity.IsFinished)
                    finish = activity.ActualEndTime;
                start = activity.ApplyConstraintStart(start);
                finish = activity.ApplyConstraintEnd(finish);
            }

            activity.LateFinish = finish;
            activity.LateStart = start;
            SetLateFinishComputed(activity);
        }

        /// <summary>
        /// Publishes the project end to the model, then schedules each root tree.
        /// </summary>
        private void Schedule()
        {
            // _projectEnd comes from the forward pass that ran most recently.
            _model.EndDate = _projectEnd;
            foreach (SchedulingActivity activity in _model.Activities)
            {
                if (activity.Parent == null)
                    Schedule(activity);
            }
        }

        /// <summary>
        /// Post-order walk: each child gets its start, end and slack before its parent.
        /// </summary>
        private void Schedule(SchedulingActivity activity)
        {
            foreach (SchedulingActivity child in activity.Children)
            {
                Schedule(child);
            }
            // As-late-as-possible activities take their late dates; all others take leveled early
            // start and early finish.
            ScheduleActivity(activity, activity.Constraint != ActivityConstraintType.AsLateAsPossible);
            ComputeSlack(activity);
        }

        /// <summary>
        /// Copies one set of computed dates into StartTime and EndTime; asSoon picks the early set.
        /// </summary>
        private static void ScheduleActivity(SchedulingActivity activity, bool asSoon)
        {
            if (asSoon)
            {
                activity.StartTime = activity.LeveledEarlyStart;
                activity.EndTime = activity.EarlyFinish;
            }
            else
            {
                activity.StartTime = activity.LateStart;
                activity.EndTime = activity.LateFinish;
            }
        }

        /// <summary>
        /// Total slack is measured in working time on the model calendar; free slack is capped by
        /// each outgoing link.
        /// </summary>
        private void ComputeSlack(SchedulingActivity activity)
        {
            // As-late-as-possible activities already sit at their late dates, so their total slack
            // is zero.
            if (activity.Constraint == ActivityConstraintType.AsLateAsPossible)
            {
                activity.TotalSlack = TimeSpan.Zero;
            }
            else
            {
                TimeSpan startSlack = Calendar.WorkBetween(activity.LeveledEarlyStart, activity.LateStart);
                TimeSpan finishSlack = Calendar.WorkBetween(activity.EarlyFinish, activity.LateFinish);
                // Once started, only finish slack counts because the start is fixed; otherwise the
                // smaller of start and finish slack is used.
                activity.TotalSlack = activity.IsStarted ? finishSlack : TimeUtil.Min(startSlack, finishSlack);
            }
            // A fully complete activity, WorkComplete exactly 1, is never critical whatever its
            // slack.
            activity.IsCritical = activity.WorkComplete != 1f && activity.TotalSlack <= _model.CriticalSlackThreshold;

            // Free slack starts at total slack and shrinks to the working time between this
            // activity's date plus lag and the successor's date, for every outgoing link.
            TimeSpan freeSlack = activity.TotalSlack;
            foreach (SchedulingConstraint constraint in GetFromConstraints(activity))
            {
                SchedulingActivity successor = constraint.ToActivity;
                switch (constraint.Type)
                {
                    case ConstraintType.EndToStart:
                        freeSlack = TimeUtil.Min(freeSlack, Calendar.WorkBetween(constraint.AddLag(activity.EarlyFinish), successor.LeveledEarlyStart));
                        break;
                    case ConstraintType.StartToStart:
                        freeSlack = TimeUtil.Min(freeSlack, Calendar.WorkBetween(constraint.AddLag(activity.LeveledEarlyStart), successor.LeveledEarlyStart));
                        break;
                    case ConstraintType.EndToEnd:
                        freeSlack = TimeUtil.Min(freeSlack, Calendar.WorkBetween(constraint.AddLag(activity.EarlyFinish), successor.EarlyFinish));
                        break;
                    case ConstraintType.StartToEnd:
                        freeSlack = TimeUtil.Min(freeSlack, Calendar.WorkBetween(constraint.AddLag(activity.LeveledEarlyStart), successor.EarlyFinish));
                        break;
                }
            }
            activity.FreeSlack = freeSlack;
        }

        /// <summary>
        /// Prepares a leveling run: raises the model's leveling flag, numbers activities, snapshots
        /// their times and builds the transitive predecessor and successor sets.
        /// </summary>
        private void InitLeveling()
        {
            // Cleared again in EndLeveling, and in LevelResources before its final critical path
            // pass.
            _model._leveling = true;
            _IDS.Clear();
            _demands.Clear();
            int id = 0;
            foreach (SchedulingActivity activity in _model.Activities)
            {
                if (activity.Parent == null)
                    InitLeveling(activity, ref id);
            }
            ComputeSuccessors();
            ComputePredecessors();
        }

        /// <summary>
        /// Numbers the tree in pre-order: a parent gets its number before its children, and roots
        /// follow model order.
        /// </summary>
        private void InitLeveling(SchedulingActivity activity, ref int id)
        {
            _IDS[activity] = id;
            id = id + 1;
            // Only when the model asks for it are old delays cleared, so a new run can build on
            // delays from an earlier one.
            if (_model.ClearDelaysBeforeLeveling)
                activity.LevelingDelay = TimeSpan.Zero;
            // Records each activity's times before any delay is added.
            activity.PreleveledStart = activity.StartTime;
            activity.PreleveledEnd = activity.EndTime;
            foreach (SchedulingActivity child in activity.Children)
            {
                InitLeveling(child, ref id);
            }
        }

        /// <summary>
        /// Drops all leveling scratch state and lowers the model's leveling flag.
        /// </summary>
        private void EndLeveling()
        {
            _IDS.Clear();
            _demands.Clear();
            _cumulatedSuccessors.Clear();
            _cumulatedPredecessors.Clear();
            _invalidatedActivities.Clear();
            _model._leveling = false;
        }

        /// <summary>
        /// Resets every activity's delay without recomputing dates; the next forward pass picks up
        /// the change.
        /// </summary>
        public void ClearLeveling()
        {
            foreach (SchedulingActivity activity in _model.Activities)
            {
                activity.LevelingDelay = TimeSpan.Zero;
            }
        }

        /// <summary>
        /// True when any reservation is on a work resource.
        /// </summary>
        private static bool UseWorkResource(SchedulingActivity activity)
        {
            return activity.Reservations.Any(res => res.Resource.Type == ResourceType.Work);
        }

        /// <summary>
        /// Leveling only moves leaf, non-milestone activities that reserve at least one work
        /// resource.
        /// </summary>
        private HashSet<SchedulingActivity> GetAllLevelingActivities()
        {
            HashSet<SchedulingActivity> result = new HashSet<SchedulingActivity>();
            foreach (SchedulingActivity activity in _model.Activities)
            {
                if (!activity.IsSummary && !activity.IsMilestone && UseWorkResource(activity))
                    result.Add(activity);
            }
            return result;
        }

        /// <summary>
        /// Total units the activity reserves on one resource, cached in _demands until the leveling
        /// scratch state is cleared.
        /// </summary>
        private float GetDemand(SchedulingActivity activity, SchedulingResource resource)
        {
            float demand = 0f;
            Dictionary<SchedulingResource, float> demands;
            // A failed lookup leaves demand at zero, but it is then recomputed, so zero is never
            // returned from a missing entry.
            if (_demands.TryGetValue(activity, out demands) && demands.TryGetValue(resource, out demand))
                return demand;

            // Several reservations on one resource add up; for example 0.5 and 0.5 units give 1.0.
            demand = activity.Reservations.Sum(r => r.Resource == resource ? r.Units : 0f);
            if (demands == null)
            {
                demands = new Dictionary<SchedulingResource, float>();
                _demands[activity] = demands;
            }
            demands[resource] = demand;
            return demand;
        }

        /// <summary>
        /// True when any reservation names this resource.
        /// </summary>
        private static bool UseResource(SchedulingActivity activity, SchedulingResource res)
        {
            return activity.Reservations.Any(r => r.Resource == res);
        }

        /// <summary>
        /// True when some transitive predecessor that is itself being leveled starts after time, so
        /// it may still move.
        /// </summary>
        private bool HasNonLeveledPred(SchedulingActivity activity, DateTime time, HashSet<SchedulingActivity> levelingActivities)
        {
            IEnumerable<SchedulingActivity> predecessors;
            if (!_cumulatedPredecessors.TryGetValue(activity, out predecessors))
                return false;
            // Reads the _startTime field directly; an activity with no stored predecessor set has
            // no such predecessor.
            return predecessors.Any(pred => pred._startTime > time && levelingActivities.Contains(pred));
        }

        /// <summary>
        /// An activity whose demand alone is above the maximum cannot fit at any time, however long
        /// it is delayed.
        /// </summary>
        public bool UseMoreThanMax(SchedulingActivity activity, SchedulingResource resource)
        {
            return GetDemand(activity, resource) > resource.MaxUnits;
        }

        /// <summary>
        /// True when the activity exceeds the maximum on any resource it reserves.
        /// </summary>
        public bool UseMoreThanMax(SchedulingActivity activity)
        {
            return activity.Reservations.Any(r => UseMoreThanMax(activity, r.Resource));
        }

        /// <summary>
        /// An activity can be pushed past time only if CanDelay allows it and its no-later-than
        /// constraint still leaves room after time.
        /// </summary>
        private static bool CanLevel(SchedulingActivity activity, DateTime time)
        {
            if (!activity.CanDelay())
                return false;
            switch (activity.Constraint)
            {
                case ActivityConstraintType.FinishNoLaterThan:
                    // For finish-no-later-than, the latest allowed start is the constraint date
                    // minus the duration in working time, or the date itself for a milestone.
                    DateTime latestStart = activity.Duration.Ticks == 0L
                        ? activity.ConstraintDate
                        : activity.RemoveWorkDuration(activity.ConstraintDate, activity.Duration);
                    return latestStart > time;
                case ActivityConstraintType.StartNoLaterThan:
                    // For start-no-later-than the constraint date itself is the latest start.
                    return activity.ConstraintDate > time;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Only work resources with at least one reservation take part in leveling.
        /// </summary>
        private IList<SchedulingResource> GetWorkResources()
        {
            return _model.Resources.Where(r => r.Type == ResourceType.Work && r.Reservations.Count != 0).ToArray();
        }

        // Finds the earliest start after current among the activities that are not invalidated.
        private bool FindNextStart(List<SchedulingActivity> activities, DateTime current, ref DateTime next)
        {
            bool found = false;
            foreach (SchedulingActivity activity in activities)
            {
                DateTime activityStart = activity.StartTime;
                // Stale activities are skipped because their StartTime may be out of date.
                if (_invalidatedActivities.Contains(activity))
                    continue;
                // The list is sorted by start, so once a start is not earlier than next no later
                // entry can improve it. For example, with current 9:00 and starts 8:00, 9:00,
                // 11:00, 12:00, next becomes 11:00 and the loop stops at 12:00.
                if (activityStart >= next)
                    break;
                // Only starts strictly after current count, so an empty result leaves next
                // unchanged and returns false.
                if (activityStart > current)
                {
                    found = true;
                    next = activityStart;
                }
            }
            return found;
        }

        /// <summary>
        /// Walks forward through time and, at each step, delays activities until every work
        /// resource's load fits its maximum, then recomputes the full schedule with the resulting
        /// delays.
        /// </summary>
        public void LevelResources()
        {
            // Set from the model's OnLeveling answer on a reported failure, or to true on failures
            // that are not reported, so the scan can carry on past them.
            bool ignoreFailure = false;
            _invalidatedActivities.Clear();
            InitLeveling();

            IList<SchedulingResource> resources = GetWorkResources();
            HashSet<SchedulingActivity> levelingActivities = GetAllLevelingActivities();
            List<SchedulingActivity> activities = new List<SchedulingActivity>(levelingActivities);
            int remaining = activities.Count;
            int resourceCount = resources.Count;
            int total = remaining;
            // With nothing to level or no work resource, the run ends without recomputing the
            // schedule.
            if (total == 0 || resourceCount == 0)
            {
                EndLeveling();
                return;
            }

            // Start-time order drives the scan; the leveling comparer decides which candidate is
            // delayed.
            IComparer<SchedulingActivity> startComparer = new StartTimeComparer();
            LevelingComparer levelingComparer = new LevelingComparer(this);
            List<SchedulingActivity> candidates = new List<SchedulingActivity>();
            List<SchedulingActivity> ordered = new List<SchedulingActivity>();
            List<SchedulingActivity> invalidated = new List<SchedulingActivity>();
            bool hasNext = false;
            bool failed = false;
            // Stays DateUnknown unless a failure is reported.
            DateTime failureDate = ProjectSchedulingModel.DateUnknown;
            // Without any constraints the predecessor ordering step below can be skipped.
            bool hasConstraints = _model.Constraints.Count != 0;

            activities.Sort(startComparer);
            // The scan begins at the earliest start among leveling activities.
            DateTime current = activities[0].StartTime;
            do
            {
                foreach (SchedulingResource resource in resources)
                {
                    // The comparer reads this resource for its demand key, so it must be set
                    // before candidates are sorted.
                    levelingComparer.resource = resource;
                    float maxUnits = resource.MaxUnits;
                    bool overallocated = true;
                    // The same time is re-examined after each delay until the resource fits or
                    // leveling fails.
                    while (overallocated && !failed)
                    {
                        overallocated = false;

                        // Collect the activities running at the current time that use the resource.
                        candidates.Clear();
                        float load = 0f;
                        // The list is sorted by start, so the loop stops at the first activity
                        // starting after current.
                        for (int i = 0; i < remaining; i++)
                        {
                            SchedulingActivity activity = activities[i];
                            DateTime activityStart = activity.StartTime;
                            if (activityStart > current)
                                break;
                            // Running means start at or before current and end strictly after it;
                            // an activity ending exactly at current does not count.
                            if (current >= activityStart && current < activity.EndTime)
                            {
                                float demand = GetDemand(activity, resource);
                                if (demand != 0f)
                                {
                                    candidates.Add(activity);
                                    load += demand;
                                }
                            }
                        }

                        // Continue goes to the loop test with overallocated false, which ends the
                        // loop for this resource.
                        if (load <= maxUnits)
                            continue;

                        overallocated = true;
                        // Order: earlier start, earlier late start, less total slack, shorter
                        // duration, smaller demand, higher priority, lower pre-order number.
                        candidates.Sort(levelingComparer);

                        // Keep successors before their predecessors.
                        ordered.Clear();
                        if (!hasConstraints)
                        {
                            ordered.AddRange(candidates);
                        }
                        else
                        {
                            // Each candidate goes in front of the first placed activity it
                            // precedes. For example, with A and B placed and C a predecessor of B,
                            // C is inserted at index 1, giving A, C, B.
                            int inserted = 0;
                            foreach (SchedulingActivity candidate in candidates)
                            {
                                int index = inserted;
                                for (int i = inserted - 1; i >= 0; i--)
                                {
                                    if (IsPredecessor(candidate, ordered[i]))
                                        index = i;
                                }
                                ordered.Insert(index, candidate);
                                inserted++;
                            }
                        }

                        // Started activities come first, then the ones that cannot be delayed.
                        candidates.Clear();
                        // Rebuilds candidates as started activities, then those that cannot be
                        // delayed, then delayable ones in the order above.
                        int placed = 0;
                        int fixedCount = 0;
                        int startedCount = 0;
                        foreach (SchedulingActivity activity in ordered)
                        {
                            if (activity.IsStarted)
                            {
                                candidates.Insert(startedCount++, activity);
                                fixedCount++;
                                placed++;
                            }
                            else if (!CanLevel(activity, current))
                            {
                                placed++;
                                candidates.Insert(fixedCount++, activity);
                            }
                            else
                            {
                                // A delayable activity with a leveling predecessor still to start
                                // is also appended at the end, which makes it the last candidate
                                // and the one delayed.
                                if (HasNonLeveledPred(activity, current, levelingActivities))
                                    candidates.Add(activity);
                                candidates.Insert(placed++, activity);
                            }
                        }

                        // Find the first activity that exceeds the capacity.
                        int firstExceeding = 0;
                        // Adds demands in candidate order; firstExceeding becomes the index of the
                        // first one that does not fit, and every candidate before it fits
                        // together.
                        load = 0f;
                        for (int i = 0; i < candidates.Count; i++)
                        {
                            SchedulingActivity candidate = candidates[i];
                            float demand = GetDemand(candidate, resource);
                            if (load + demand > maxUnits)
                            {
                                // Failure at this date when the candidate that overflows is not
                                // started and either cannot be delayed or alone needs more than
                                // the maximum.
                                if (!candidate.IsStarted && (!CanLevel(candidate, current) || UseMoreThanMax(candidate, resource)))
                                {
                                    failed = true;
                                    failureDate = current;
                                    // Progress is the share of activities already dropped; for
                                    // example total 10 and remaining 4 give 0.6.
                                    ignoreFailure = _model.OnLeveling((float)(total - remaining) / total, failed, failureDate, resource);
                                }
                                firstExceeding = i;
                                break;
                            }
                            load += demand;
                        }

                        // Started activities are placed first, so a started last candidate means
                        // every candidate is started and nothing can be delayed.
                        if (!failed && candidates[candidates.Count - 1].IsStarted)
                        {
                            failed = true;
                            ignoreFailure = true;
                        }

                        if (failed)
                            continue;

                        // Delay the last candidate until the earliest blocking activity ends.
                        SchedulingActivity toDelay = candidates[candidates.Count - 1];
                        // Among candidates that fit, the blocker is the one ending earliest that
                        // is not the delayed activity and is either not its successor or cannot be
                        // delayed itself.
                        DateTime releaseTime = DateTime.MaxValue;
                        SchedulingActivity blocking = null;
                        for (int i = 0; i < firstExceeding; i++)
                        {
                            SchedulingActivity other = candidates[i];
                            if (other != toDelay && (!IsPredecessor(toDelay, other) || !CanLevel(other, current)))
                            {
                                DateTime otherEnd = other.EndTime;
                                if (otherEnd < releaseTime)
                                {
                                    releaseTime = otherEnd;
                                    blocking = other;
                                }
                            }
                        }

                        // With no blocker there is no time to delay to, so this date is given up
                        // and the scan moves on.
                        if (blocking == null)
                        {
                            failed = true;
                            ignoreFailure = true;
                            continue;
                        }

                        // The resource's own calendar is used when it has one, otherwise the model
                        // calendar.
                        if (resource.Calendar != null)
                            releaseTime = resource.Calendar.NextWorkingTime(releaseTime);
                        else
                            releaseTime = _model.Calendar.NextWorkingTime(releaseTime);
                        // Delays accumulate; for example a 9:00 start and a 13:00 release time add
                        // 4 hours to the existing delay.
                        toDelay.LevelingDelay += releaseTime - toDelay.StartTime;
                        // Recomputes the delayed activity, its transitive successors and their
                        // ancestors that start by current; the rest stay stale for the step below.
                        ReComputeEarlyStart(toDelay, current);
                        // Start times changed, so the list is sorted again before the next scan of
                        // this time.
                        activities.Sort(startComparer);
                    }
                }

                // An unreported failure skips advancing, and the loop ends on its condition.
                if (!failed || ignoreFailure)
                {
                    DateTime next = DateTime.MaxValue;
                    // This first value of next only bounds which stale activities get recomputed
                    // below.
                    hasNext = FindNextStart(activities, current, ref next);

                    // Recompute the invalidated activities that start before the next time.
                    _partialEarlyStartComputation = true;
                    // Same partial recompute as ReComputeEarlyStart but bounded by next; a stale
                    // activity now starting between current and next pulls next earlier.
                    _earlyStartComputed.Clear();
                    invalidated.Clear();
                    invalidated.AddRange(_invalidatedActivities);
                    foreach (SchedulingActivity activity in invalidated)
                    {
                        if (!activity.IsSummary && activity.StartTime <= next)
                        {
                            ComputeEarlyStart(activity, false);
                            if (activity.StartTime > current && activity.StartTime < next)
                            {
                                hasNext = true;
                                next = activity.StartTime;
                            }
                        }
                    }
                    // Partial mode ends here so later full passes check for cycles again.
                    _earlyStartComputed.Clear();
                    _partialEarlyStartComputation = false;
                    activities.Sort(startComparer);

                    // After sorting, next is found again from the list so that it ignores stale
                    // activities.
                    next = DateTime.MaxValue;
                    hasNext = FindNextStart(activities, current, ref next);
                    // With no next start, current becomes DateTime.MaxValue, but the loop then
                    // stops because hasNext is false.
                    current = next;

                    if (hasNext)
                    {
                        // Drop the activities that are done before the next time.
                        foreach (SchedulingActivity activity in new List<SchedulingActivity>(activities))
                        {
                            // Sorted order lets the loop stop at the first start after next;
                            // iterating a copy allows removal.
                            if (activity.StartTime > next)
                                break;
                            // An activity finished by next drops out unless a leveling predecessor
                            // still starts after next.
                            if (activity.EndTime <= next && !HasNonLeveledPred(activity, next, levelingActivities))
                                activities.Remove(activity);
                        }
                        // Leveling continues only while more than one activity remains.
                        remaining = activities.Count;
                    }

                    // A failure allowed to pass is cleared so the scan continues at the new time.
                    if (ignoreFailure)
                        failed = false;
                    _model.OnLeveling((float)(total - remaining) / total);
                }
            }
            while (!failed && hasNext && remaining > 1);

            // The flag is lowered before the final full pass; the delays stay on the activities,
            // so that pass places them with the delays applied.
            _model._leveling = false;
            ComputeCriticalPath(true);
            _model.OnLeveling(1f);
            EndLeveling();
        }

        /// <summary>
        /// Builds the transitive successor set of every activity, starting from the roots.
        /// </summary>
        private void ComputeSuccessors()
        {
            _cumulatedSuccessors.Clear();
            foreach (SchedulingActivity activity in _model.Activities)
            {
                if (activity.Parent == null)
                    ComputeSuccessors(activity);
            }
        }

        /// <summary>
        /// Memoized by key: each activity's set is stored once, after its children and successors
        /// are done.
        /// </summary>
        private void ComputeSuccessors(SchedulingActivity activity)
        {
            if (_cumulatedSuccessors.ContainsKey(activity))
                return;

            HashSet<SchedulingActivity> successors = new HashSet<SchedulingActivity>();
            // Children count as successors, so a change to a summary also marks its whole subtree
            // stale.
            foreach (SchedulingActivity child in activity.Children)
            {
                ComputeSuccessors(child);
                successors.Add(child);
                foreach (SchedulingActivity item in _cumulatedSuccessors[child])
                {
                    successors.Add(item);
                }
            }
            // Each direct successor adds itself and its own transitive set, giving the full
            // closure.
            foreach (SchedulingConstraint constraint in GetFromConstraints(activity))
            {
                SchedulingActivity successor = constraint.ToActivity;
                ComputeSuccessors(successor);
                successors.Add(successor);
                foreach (SchedulingActivity item in _cumulatedSuccessors[successor])
                {
                    successors.Add(item);
                }
            }
            // Stored even when empty, so the indexer in InvalidateEarlyStart finds every activity
            // reached from a root.
            _cumulatedSuccessors[activity] = successors;
        }

        /// <summary>
        /// Builds transitive predecessor sets for every activity; _cumulatedPredComputed keeps each
        /// from being processed twice.
        /// </summary>
        private void ComputePredecessors()
        {
            _cumulatedPredecessors.Clear();
            _cumulatedPredComputed.Clear();
            foreach (SchedulingActivity activity in _model.Activities)
            {
                // All activities are visited, not just roots; already processed ones return at
                // once.
                ComputePredecessors(activity);
            }
            _cumulatedPredComputed.Clear();
        }

        /// <summary>
        /// Like ComputeSuccessors but along incoming links; children are counted as predecessors
        /// too.
        /// </summary>
        private void ComputePredecessors(SchedulingActivity activity)
        {
            if (_cumulatedPredComputed.Contains(activity))
                return;

            HashSet<SchedulingActivity> predecessors = new HashSet<SchedulingActivity>();
            IEnumerable<SchedulingActivity> items;
            foreach (SchedulingActivity child in activity.Children)
            {
                ComputePredecessors(child);
                predecessors.Add(child);
                // A child with no predecessors and no children has no entry, so TryGetValue guards
                // the merge.
                if (_cumulatedPredecessors.TryGetValue(child, out items))
                {
                    foreach (SchedulingActivity item in items)
                    {
                        predecessors.Add(item);
                    }
                }
            }
            foreach (SchedulingConstraint constraint in GetToConstraints(activity))
            {
                SchedulingActivity predecessor = constraint.FromActivity;
                ComputePredecessors(predecessor);
                predecessors.Add(predecessor);
                if (_cumulatedPredecessors.TryGetValue(predecessor, out items))
                {
                    foreach (SchedulingActivity item in items)
                    {
                        predecessors.Add(item);
                    }
                }
            }
            _cumulatedPredComputed.Add(activity);
            // Empty sets are not stored; IsPredecessor and HasNonLeveledPred treat a missing entry
            // as no predecessors.
            if (predecessors.Count != 0)
                _cumulatedPredecessors[activity] = predecessors;
        }

        /// <summary>
        /// True when the first argument is in the second's transitive predecessor set, which also
        /// holds the second's descendants.
        /// </summary>
        public bool IsPredecessor(SchedulingActivity predecessor, SchedulingActivity activity)
        {
            IEnumerable<SchedulingActivity> predecessors;
            if (!_cumulatedPredecessors.TryGetValue(activity, out predecessors))
                return false;
            return predecessors.Any(pred => pred == predecessor);
        }

        /// <summary>
        /// Orders by the _startTime field, earliest first.
        /// </summary>
        private class StartTimeComparer : IComparer<SchedulingActivity>
        {
            public int Compare(SchedulingActivity x, SchedulingActivity y)
            {
                return DateTime.Compare(x._startTime, y._startTime);
            }
        }

        /// <summary>
        /// Orders leveling candidates for one resource, set through the resource field before each
        /// sort.
        /// </summary>
        private class LevelingComparer : IComparer<SchedulingActivity>
        {
            private Scheduler scheduler;
            internal SchedulingResource resource;

            public LevelingComparer(Scheduler scheduler)
            {
                this.scheduler = scheduler;
            }

            public int Compare(SchedulingActivity x, SchedulingActivity y)
            {
                if (x == y)
                    return 0;
                // Earlier start wins; the later keys only break ties.
                if (x.StartTime != y.StartTime)
                    return x.StartTime.CompareTo(y.StartTime);
                if (x.LateStart != y.LateStart)
                    return x.LateStart.CompareTo(y.LateStart);
                TimeSpan xSlack = x.TotalSlack;
                TimeSpan ySlack = y.TotalSlack;
                if (xSlack != ySlack)
                    return xSlack.CompareTo(ySlack);
                if (x.Duration != y.Duration)
                    return x.Duration.CompareTo(y.Duration);
                float xDemand = scheduler.GetDemand(x, resource);
                float yDemand = scheduler.GetDemand(y, resource);
                if (xDemand != yDemand)
                    return xDemand.CompareTo(yDemand);
                // Negated so the higher priority sorts first.
                if (x.Priority != y.Priority)
                    return -x.Priority.CompareTo(y.Priority);
                // Distinct activities with different pre-order numbers never compare equal, which
                // keeps the sort order fixed.
                return scheduler._IDS[x].CompareTo(scheduler._IDS[y]);
            }
        }
    }
}
