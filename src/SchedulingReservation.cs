namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// The units of a resource that an activity of a ProjectSchedulingModel takes.
    /// </summary>
    public class SchedulingReservation : GanttData
    {
        private SchedulingActivity _activity;
        private SchedulingResource _resource;
        private float _units = 1f;

        /// <summary>
        /// The activity; the reservation is in its Reservations.
        /// </summary>
        public SchedulingActivity Activity
        {
            get { return _activity; }
            set { SetLinkEnd(ref _activity, value, a => a._reservations, "Activity"); }
        }

        /// <summary>
        /// The resource; the reservation is in its Reservations.
        /// </summary>
        public SchedulingResource Resource
        {
            get { return _resource; }
            set { SetLinkEnd(ref _resource, value, r => r._reservations, "Resource"); }
        }

        public float Units
        {
            get { return _units; }
            set { SetValue(ref _units, value, "Units"); }
        }

        /// <summary>
        /// The model holding the reservation, set by the model.
        /// </summary>
        public ProjectSchedulingModel GanttModel { get; internal set; }
    }
}
