using System.Collections.ObjectModel;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// A resource of a ProjectSchedulingModel. Leveling keeps the units reserved on a work
    /// resource within its MaxUnits.
    /// </summary>
    public class SchedulingResource : HierarchicalGanttData<SchedulingResource>
    {
        private string _name;
        private WorkCalendar _calendar;
        private ResourceType _type = ResourceType.Work;
        private float _maxUnits = 1f;
        internal ObservableCollection<SchedulingReservation> _reservations = new ObservableCollection<SchedulingReservation>();

        public SchedulingResource()
        {
            Reservations = new ReadOnlyObservableCollection<SchedulingReservation>(_reservations);
        }

        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value, "Name"); }
        }

        /// <summary>
        /// The resource's own calendar, based on a base calendar of the model. A resource added to
        /// the model without one gets a calendar based on the model's calendar.
        /// </summary>
        public WorkCalendar Calendar
        {
            get { return _calendar; }
            set { SetValue(ref _calendar, value, "Calendar"); }
        }

        public ResourceType Type
        {
            get { return _type; }
            set { SetValue(ref _type, value, "Type"); }
        }

        public float MaxUnits
        {
            get { return _maxUnits; }
            set { SetValue(ref _maxUnits, value, "MaxUnits"); }
        }

        public ReadOnlyCollection<SchedulingReservation> Reservations { get; private set; }

        /// <summary>
        /// The model holding the resource, set by the model.
        /// </summary>
        public ProjectSchedulingModel GanttModel { get; internal set; }
    }
}
