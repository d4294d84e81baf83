using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Project scheduling model: activities with work durations, precedence constraints, resources
    /// and reservations. ComputeCriticalPath places the activities on the project calendar, and
    /// LevelResources delays them so no work resource is overallocated.
    /// </summary>
    public class ProjectSchedulingModel : GanttModel<SchedulingActivity, SchedulingConstraint, SchedulingResource, SchedulingReservation>, INotifyPropertyChanged
    {
        /// <summary>
        /// A date that is not set, such as the actual start of an activity not yet started.
        /// </summary>
        public static readonly DateTime DateUnknown = DateTime.MinValue;

        private Scheduler _scheduler;
        private CalendarCollection _baseCalendars;
        private WorkCalendar _calendar;
        /// <summary>
        /// True while the scheduler levels resources.
        /// </summary>
        internal bool _leveling;

        public ProjectSchedulingModel()
        {
            _scheduler = new Scheduler(this);
            _baseCalendars = new CalendarCollection(this);
            Calendar = new WorkCalendar("Standard");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised as resource leveling progresses, and when it cannot resolve an overallocation.
        /// </summary>
        public event LevelingProgressEventHandler LevelingProgress;

        /// <summary>
        /// The base calendars of the project; it holds the project calendar.
        /// </summary>
        public ObservableCollection<WorkCalendar> BaseCalendars
        {
            get { return _baseCalendars; }
        }

        /// <summary>
        /// The project calendar. Setting it adds it to BaseCalendars if it is not there yet.
        /// </summary>
        [TypeConverter(typeof(BaseCalendarsTypeConverter))]
        public WorkCalendar Calendar
        {
            get { return _calendar; }
            set
            {
                if (!_baseCalendars.Contains(value))
                {
                    _baseCalendars.Add(value);
                }
                _calendar = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Calendar"));
                }
            }
        }

        public DateTime StartDate { get; set; } = DateTime.Today;

        /// <summary>
        /// The latest end of the activities, set by a scheduling run.
        /// </summary>
        public DateTime EndDate { get; internal set; }

        public double MinutesPerDay { get; set; } = TimeSpanConverter.DefaultMinutesPerDay;

        public double MinutesPerWeek { get; set; } = TimeSpanConverter.DefaultMinutesPerWeek;

        public double DaysPerMonth { get; set; } = TimeSpanConverter.DefaultDaysPerMonth;

        /// <summary>
        /// An activity whose total slack is at most this is critical.
        /// </summary>
        [TypeConverter(typeof(WorkDurationConverter))]
        public TimeSpan CriticalSlackThreshold { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// True to bound each activity without successors by its own early finish rather than by
        /// the project end, so that each chain ends critical.
        /// </summary>
        public bool MultipleCriticalPath { get; set; }

        public bool ClearDelaysBeforeLeveling { get; set; } = true;

        /// <summary>
        /// Computes the early and late dates, slacks and critical flags of all activities.
        /// </summary>
        public void ComputeCriticalPath()
        {
            Run(() => _scheduler.ComputeCriticalPath(true));
        }

        /// <summary>
        /// Delays activities so that no work resource is used over its MaxUnits.
        /// </summary>
        public void LevelResources()
        {
            Run(() =>
            {
                if (ClearDelaysBeforeLeveling)
                {
                    _scheduler.ClearLeveling();
                }
                _scheduler.ComputeCriticalPath(true);
                _scheduler.LevelResources();
            });
        }

        /// <summary>
        /// Removes the leveling delays and computes the critical path again.
        /// </summary>
        public void ClearLeveling()
        {
            Run(() =>
            {
                _scheduler.ClearLeveling();
                _scheduler.ComputeCriticalPath(true);
            });
        }

        /// <summary>
        /// A run is one property change session of the activities, also when it throws.
        /// </summary>
        private void Run(Action run)
        {
            var activities = (PostNotifyCollection<SchedulingActivity>)Activities;
            activities.StartSession();
            try
            {
                _scheduler.Init();
                try
                {
                    run();
                }
                finally
                {
                    _scheduler.End();
                }
            }
            finally
            {
                activities.EndSession();
            }
        }

        internal void OnLeveling(float progress)
        {
            OnLeveling(progress, false, DateUnknown, null);
        }

        /// <summary>
        /// Raises LevelingProgress and returns whether a handler asked to skip the failure.
        /// </summary>
        internal bool OnLeveling(float progress, bool error, DateTime date, SchedulingResource resource)
        {
            var args = new LevelingProgressEventArgs(progress) { error = error, date = date, resource = resource };
            if (LevelingProgress != null)
            {
                LevelingProgress(this, args);
            }
            return args.Skip;
        }

        #region Callbacks

        protected override void ActivitiesAdded(IList<SchedulingActivity> activities)
        {
            base.ActivitiesAdded(activities);
            foreach (var a in activities)
            {
                a.GanttModel = this;
            }
        }

        /// <summary>
        /// The activity leaves its parent, and its constraints and reservations leave the model.
        /// </summary>
        protected override void ActivitiesRemoved(IList<SchedulingActivity> activities)
        {
            base.ActivitiesRemoved(activities);
            foreach (var a in activities)
            {
                a.GanttModel = null;
                a.Parent = null;
                foreach (var c in a.FromConstraints.Concat(a.ToConstraints).ToArray())
                {
                    Constraints.Remove(c);
                }
                foreach (var r in a.Reservations.ToArray())
                {
                    Reservations.Remove(r);
                }
            }
        }

        protected override void ResourcesAdded(IList<SchedulingResource> resources)
        {
            base.ResourcesAdded(resources);
            foreach (var r in resources)
            {
                r.GanttModel = this;
                if (r.Calendar == null)
                {
                    r.Calendar = new WorkCalendar(r.Name, Calendar);
                }
            }
        }

        /// <summary>
        /// The resource leaves its parent, and its reservations leave the model.
        /// </summary>
        protected override void ResourcesRemoved(IList<SchedulingResource> resources)
        {
            base.ResourcesRemoved(resources);
            foreach (var r in resources)
            {
                r.GanttModel = null;
                r.Parent = null;
                foreach (var a in r.Reservations.ToArray())
                {
                    Reservations.Remove(a);
                }
            }
        }

        protected override void ConstraintsAdded(IList<SchedulingConstraint> constraints)
        {
            base.ConstraintsAdded(constraints);
            foreach (var c in constraints)
            {
                c.GanttModel = this;
            }
        }

        protected override void ConstraintsRemoved(IList<SchedulingConstraint> constraints)
        {
            base.ConstraintsRemoved(constraints);
            foreach (var c in constraints)
            {
                c.GanttModel = null;
                c.FromActivity = null;
                c.ToActivity = null;
            }
        }

        protected override void ReservationsAdded(IList<SchedulingReservation> reservations)
        {
            base.ReservationsAdded(reservations);
            foreach (var a in reservations)
            {
                a.GanttModel = this;
            }
        }

        protected override void ReservationsRemoved(IList<SchedulingReservation> reservations)
        {
            base.ReservationsRemoved(reservations);
            foreach (var a in reservations)
            {
                a.GanttModel = null;
                a.Activity = null;
                a.Resource = null;
            }
        }
        #endregion
    }
}
