using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// An activity of a ProjectSchedulingModel: what it asks for (work duration, calendar, date
    /// constraint, actual dates) and the dates the scheduler computes for it.
    /// </summary>
    public class SchedulingActivity : HierarchicalGanttData<SchedulingActivity>
    {
        private string _name;
        private TimeSpan _duration;
        private WorkCalendar _calendar;
        private ActivityConstraintType _constraint;
        /// <summary>
        /// DateUnknown is the "no date" sentinel. If a bounding Constraint is set without a
        /// ConstraintDate, ApplyConstraintStart and ApplyConstraintEnd use this sentinel as the
        /// bound.
        /// </summary>
        private DateTime _constraintDate = ProjectSchedulingModel.DateUnknown;
        private int _priority;
        private float _workComplete;
        /// <summary>
        /// These stay at DateUnknown until set. IsStarted and IsFinished compare only against that
        /// sentinel, never against the current date.
        /// </summary>
        private DateTime _actualStartTime = ProjectSchedulingModel.DateUnknown;
        private DateTime _actualEndTime = ProjectSchedulingModel.DateUnknown;
        internal DateTime _startTime;
        private DateTime _endTime;
        private DateTime _earlyStart;
        private DateTime _earlyFinish;
        private DateTime _lateStart;
        private DateTime _lateFinish;
        private TimeSpan _totalSlack;
        private TimeSpan _freeSlack;
        private bool _isCritical;
        private TimeSpan _levelingDelay;
        private DateTime _preleveledStart;
        private DateTime _preleveledEnd;
        /// <summary>
        /// The model fills and empties these lists as constraints and reservations are added or
        /// removed. Outside code sees them only through the read-only wrappers.
        /// </summary>
        internal ObservableCollection<SchedulingConstraint> _fromConstraints = new ObservableCollection<SchedulingConstraint>();
        internal ObservableCollection<SchedulingConstraint> _toConstraints = new ObservableCollection<SchedulingConstraint>();
        internal ObservableCollection<SchedulingReservation> _reservations = new ObservableCollection<SchedulingReservation>();

        public SchedulingActivity()
        {
            // The wrappers are live views over the same lists, so they never need rebuilding.
            FromConstraints = new ReadOnlyObservableCollection<SchedulingConstraint>(_fromConstraints);
            ToConstraints = new ReadOnlyObservableCollection<SchedulingConstraint>(_toConstraints);
            Reservations = new ReadOnlyObservableCollection<SchedulingReservation>(_reservations);
        }

        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value, "Name"); }
        }

        /// <summary>
        /// The work the activity takes, in working time of its calendar. Zero makes a milestone.
        /// </summary>
        [TypeConverter(typeof(WorkDurationConverter))]
        public TimeSpan Duration
        {
            get { return _duration; }
            set { SetValue(ref _duration, value, "Duration"); }
        }

        /// <summary>
        /// A base calendar of the model, or null to work on the model's calendar.
        /// </summary>
        [TypeConverter(typeof(BaseCalendarsTypeConverter))]
        public WorkCalendar Calendar
        {
            get { return _calendar; }
            set { SetValue(ref _calendar, value, "Calendar"); }
        }

        public ActivityConstraintType Constraint
        {
            get { return _constraint; }
            set { SetValue(ref _constraint, value, "Constraint"); }
        }

        public DateTime ConstraintDate
        {
            get { return _constraintDate; }
            set { SetValue(ref _constraintDate, value, "ConstraintDate"); }
        }

        /// <summary>
        /// Among otherwise equal activities, the one of lower priority is delayed first by leveling.
        /// </summary>
        public int Priority
        {
            get { return _priority; }
            set { SetValue(ref _priority, value, "Priority"); }
        }

        /// <summary>
        /// The part of the work done, from 0 to 1.
        /// </summary>
        public float WorkComplete
        {
            get { return _workComplete; }
            set { SetValue(ref _workComplete, value, "WorkComplete"); }
        }

        public DateTime ActualStartTime
        {
            get { return _actualStartTime; }
            set { SetValue(ref _actualStartTime, value, "ActualStartTime"); }
        }

        public DateTime ActualEndTime
        {
            get { return _actualEndTime; }
            set { SetValue(ref _actualEndTime, value, "ActualEndTime"); }
        }

        public bool IsStarted
        {
            get { return _actualStartTime != ProjectSchedulingModel.DateUnknown; }
        }

        public bool IsFinished
        {
            get { return _actualEndTime != ProjectSchedulingModel.DateUnknown; }
        }

        public DateTime StartTime
        {
            get { return _startTime; }
            set { SetValue(ref _startTime, value, "StartTime"); }
        }

        public DateTime EndTime
        {
            get { return _endTime; }
            set { SetValue(ref _endTime, value, "EndTime"); }
        }

        /// <summary>
        /// The scheduler writes the early and late dates, the slacks and IsCritical. Their setters
        /// are internal.
        /// </summary>
        public DateTime EarlyStart
        {
            get { return _earlyStart; }
            internal set { SetValue(ref _earlyStart, value, "EarlyStart"); }
        }

        public DateTime EarlyFinish
        {
            get { return _earlyFinish; }
            internal set { SetValue(ref _earlyFinish, value, "EarlyFinish"); }
        }

        public DateTime LateStart
        {
            get { return _lateStart; }
            internal set { SetValue(ref _lateStart, value, "LateStart"); }
        }

        public DateTime LateFinish
        {
            get { return _lateFinish; }
            internal set { SetValue(ref _lateFinish, value, "LateFinish"); }
        }

        /// <summary>
        /// Slack is counted in working time. In the tests, an activity with an 08:00 early start
        /// and a 13:00 late start has 4 hours of slack, because the lunch hour does not count.
        /// </summary>
        [TypeConverter(typeof(WorkDurationConverter))]
        public TimeSpan TotalSlack
        {
            get { return _totalSlack; }
            internal set { SetValue(ref _totalSlack, value, "TotalSlack"); }
        }

        [TypeConverter(typeof(WorkDurationConverter))]
        public TimeSpan FreeSlack
        {
            get { return _freeSlack; }
            internal set { SetValue(ref _freeSlack, value, "FreeSlack"); }
        }

        public bool IsCritical
        {
            get { return _isCritical; }
            internal set { SetValue(ref _isCritical, value, "IsCritical"); }
        }

        /// <summary>
        /// How much resource leveling moves the start after the early start.
        /// </summary>
        [TypeConverter(typeof(WorkDurationConverter))]
        public TimeSpan LevelingDelay
        {
            // ClearLeveling brings this back to zero.
            get { return _levelingDelay; }
            set { SetValue(ref _levelingDelay, value, "LevelingDelay"); }
        }

        /// <summary>
        /// This keeps the start from before leveling. The tests show it unchanged after leveling
        /// delays the activity.
        /// </summary>
        public DateTime PreleveledStart
        {
            get { return _preleveledStart; }
            internal set { SetValue(ref _preleveledStart, value, "PreleveledStart"); }
        }

        public DateTime PreleveledEnd
        {
            get { return _preleveledEnd; }
            internal set { SetValue(ref _preleveledEnd, value, "PreleveledEnd"); }
        }

        /// <summary>
        /// This is plain DateTime addition, so the delay counts as elapsed time here. An early
        /// start of Monday 08:00 with a 24-hour delay gives Tuesday 08:00.
        /// </summary>
        public DateTime LeveledEarlyStart
        {
            get { return _earlyStart + _levelingDelay; }
        }

        /// <summary>
        /// Late dates never include the leveling delay, so these are the late dates themselves.
        /// </summary>
        public DateTime PreLevelLateStart
        {
            get { return _lateStart; }
        }

        public DateTime PreLevelLateFinish
        {
            get { return _lateFinish; }
        }

        /// <summary>
        /// This depends on the children alone, not on Duration.
        /// </summary>
        public bool IsSummary
        {
            get { return Children.Count != 0; }
        }

        /// <summary>
        /// Only an exactly zero duration counts.
        /// </summary>
        public bool IsMilestone
        {
            get { return _duration == TimeSpan.Zero; }
        }

        /// <summary>
        /// The model holding the activity, set by the model.
        /// </summary>
        public ProjectSchedulingModel GanttModel { get; internal set; }

        /// <summary>
        /// The constraints to the successors.
        /// </summary>
        public ReadOnlyCollection<SchedulingConstraint> FromConstraints { get; private set; }

        /// <summary>
        /// The constraints from the predecessors.
        /// </summary>
        public ReadOnlyCollection<SchedulingConstraint> ToConstraints { get; private set; }

        public ReadOnlyCollection<SchedulingReservation> Reservations { get; private set; }

        /// <summary>
        /// This needs GanttModel when Calendar is null. An activity outside a model with no
        /// calendar of its own throws NullReferenceException from every calendar method below, and
        /// from the constraint cases that convert durations.
        /// </summary>
        private WorkCalendar WorkingCalendar
        {
            // The calendar is read on each call, so a change to either calendar takes effect at
            // the next call.
            get { return _calendar ?? GanttModel.Calendar; }
        }

        public DateTime NextWorkingTime(DateTime time)
        {
            return WorkingCalendar.NextWorkingTime(time);
        }

        public DateTime PreviousWorkingTime(DateTime time)
        {
            return WorkingCalendar.PreviousWorkingTime(time);
        }

        public DateTime AddWorkDuration(DateTime time, TimeSpan duration)
        {
            return WorkingCalendar.AddWorkDuration(time, duration);
        }

        public DateTime RemoveWorkDuration(DateTime time, TimeSpan duration)
        {
            return WorkingCalendar.RemoveWorkDuration(time, duration);
        }

        /// <summary>
        /// Leveling may delay an activity that has not started and is not bound to a date.
        /// </summary>
        public bool CanDelay()
        {
            // No-earlier and no-later bounds still allow a delay. Only a recorded actual start or
            // an exact date forbids one.
            return !IsStarted && _constraint != ActivityConstraintType.StartOn && _constraint != ActivityConstraintType.FinishOn;
        }

        /// <summary>
        /// The start <paramref name="start"/> moved to satisfy the date constraint.
        /// </summary>
        public DateTime ApplyConstraintStart(DateTime start)
        {
            switch (_constraint)
            {
                // Finish bounds become start bounds by removing Duration in working time. A
                // FinishNoLaterThan of Tuesday 12:00 on an 8-hour activity caps the start at
                // Monday 13:00.
                case ActivityConstraintType.StartNoEarlierThan:
                    return TimeUtil.Max(start, _constraintDate);
                case ActivityConstraintType.StartNoLaterThan:
                    // Min can move the start before what the links give. In the tests this bound
                    // wins over a predecessor that ends later.
                    return TimeUtil.Min(start, _constraintDate);
                case ActivityConstraintType.FinishNoEarlierThan:
                    return TimeUtil.Max(start, RemoveWorkDuration(_constraintDate, _duration));
                case ActivityConstraintType.FinishNoLaterThan:
                    return TimeUtil.Min(start, RemoveWorkDuration(_constraintDate, _duration));
                case ActivityConstraintType.StartOn:
                    // StartOn and FinishOn ignore the start passed in.
                    return _constraintDate;
                case ActivityConstraintType.FinishOn:
                    return RemoveWorkDuration(_constraintDate, _duration);
                // Other types, AsLateAsPossible among them, leave the date as given.
                default:
                    return start;
            }
        }

        /// <summary>
        /// The end <paramref name="end"/> moved to satisfy the date constraint.
        /// </summary>
        public DateTime ApplyConstraintEnd(DateTime end)
        {
            switch (_constraint)
            {
                case ActivityConstraintType.StartNoEarlierThan:
                    // Start bounds become end bounds by adding Duration in working time. A
                    // StartNoLaterThan of Monday 13:00 on an 8-hour activity caps the end at
                    // Tuesday 12:00, because the night does not count.
                    return TimeUtil.Max(end, AddWorkDuration(_constraintDate, _duration));
                case ActivityConstraintType.StartNoLaterThan:
                    return TimeUtil.Min(end, AddWorkDuration(_constraintDate, _duration));
                case ActivityConstraintType.FinishNoEarlierThan:
                    return TimeUtil.Max(end, _constraintDate);
                case ActivityConstraintType.FinishNoLaterThan:
                    return TimeUtil.Min(end, _constraintDate);
                case ActivityConstraintType.StartOn:
                    return AddWorkDuration(_constraintDate, _duration);
                case ActivityConstraintType.FinishOn:
                    return _constraintDate;
                default:
                    return end;
            }
        }
    }
}
