using System;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// A precedence link between two activities of a ProjectSchedulingModel, with a lag.
    /// </summary>
    public class SchedulingConstraint : GanttData
    {
        private SchedulingActivity _fromActivity;
        private SchedulingActivity _toActivity;
        private ConstraintType _type = ConstraintType.EndToStart;
        private LagFormat _lagFormat = LagFormat.Duration;
        private double _lag;

        /// <summary>
        /// The predecessor; the constraint is in its FromConstraints.
        /// </summary>
        public SchedulingActivity FromActivity
        {
            get { return _fromActivity; }
            set { SetLinkEnd(ref _fromActivity, value, a => a._fromConstraints, "FromActivity"); }
        }

        /// <summary>
        /// The successor; the constraint is in its ToConstraints.
        /// </summary>
        public SchedulingActivity ToActivity
        {
            get { return _toActivity; }
            set { SetLinkEnd(ref _toActivity, value, a => a._toConstraints, "ToActivity"); }
        }

        public ConstraintType Type
        {
            get { return _type; }
            set { SetValue(ref _type, value, "Type"); }
        }

        public LagFormat LagFormat
        {
            get { return _lagFormat; }
            set { SetValue(ref _lagFormat, value, "LagFormat"); }
        }

        /// <summary>
        /// Days for a duration lag, percents of the predecessor's duration for a percentage lag.
        /// A negative lag is a lead.
        /// </summary>
        public double Lag
        {
            get { return _lag; }
            set { SetValue(ref _lag, value, "Lag"); }
        }

        /// <summary>
        /// The model holding the constraint, set by the model.
        /// </summary>
        public ProjectSchedulingModel GanttModel { get; internal set; }

        /// <summary>
        /// The time <paramref name="time"/> moved forward by the lag.
        /// </summary>
        public DateTime AddLag(DateTime time)
        {
            return MoveByLag(time, _lag);
        }

        /// <summary>
        /// The time <paramref name="time"/> moved back by the lag.
        /// </summary>
        public DateTime RemoveLag(DateTime time)
        {
            return MoveByLag(time, -_lag);
        }

        /// <summary>
        /// Work lags count on the successor's calendar, elapsed lags in plain time.
        /// </summary>
        private DateTime MoveByLag(DateTime time, double lag)
        {
            switch (_lagFormat)
            {
                case LagFormat.Duration:
                    return _toActivity.AddWorkDuration(time, TimeSpan.FromMinutes(lag * GanttModel.MinutesPerDay));
                case LagFormat.EllapsedDuration:
                    return time + TimeSpan.FromDays(lag);
                case LagFormat.Percentage:
                    return _toActivity.AddWorkDuration(time, _fromActivity.Duration * (lag / 100));
                default:
                    return time + _fromActivity.Duration * (lag / 100);
            }
        }
    }
}
