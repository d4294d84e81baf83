using System;
using System.Collections.ObjectModel;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// An activity of a SimpleGanttModel: a name and the dates it is shown at.
    /// </summary>
    public class SimpleActivity : HierarchicalGanttData<SimpleActivity>
    {
        private string _name;
        private DateTime _startTime;
        private DateTime _endTime;
        /// <summary>
        /// The SimpleGanttModel keeps these lists as links and reservations are added or removed.
        /// Removing the activity from the model empties them and nulls both ends of each link.
        /// </summary>
        internal ObservableCollection<SimpleConstraint> _fromConstraints = new ObservableCollection<SimpleConstraint>();
        internal ObservableCollection<SimpleConstraint> _toConstraints = new ObservableCollection<SimpleConstraint>();
        internal ObservableCollection<SimpleReservation> _reservations = new ObservableCollection<SimpleReservation>();

        public SimpleActivity()
        {
            // These are live read-only views over the lists above. They are built once, so the
            // properties never change identity.
            FromConstraints = new ReadOnlyObservableCollection<SimpleConstraint>(_fromConstraints);
            ToConstraints = new ReadOnlyObservableCollection<SimpleConstraint>(_toConstraints);
            Reservations = new ReadOnlyObservableCollection<SimpleReservation>(_reservations);
        }

        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value, "Name"); }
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
        /// The constraints to the successors.
        /// </summary>
        public ReadOnlyCollection<SimpleConstraint> FromConstraints { get; private set; }

        /// <summary>
        /// The constraints from the predecessors.
        /// </summary>
        public ReadOnlyCollection<SimpleConstraint> ToConstraints { get; private set; }

        public ReadOnlyCollection<SimpleReservation> Reservations { get; private set; }
    }
}
