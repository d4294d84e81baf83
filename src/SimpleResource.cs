/*
 * Keeps a resource's name, with change notification, and the reservations that point at it, which
 * other code sees only through a read-only view.
 */
using System.Collections.ObjectModel;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// A resource of a SimpleGanttModel.
    /// </summary>
    public class SimpleResource : HierarchicalGanttData<SimpleResource>
    {
        private string _name;
        /// <summary>
        /// SimpleReservation.Resource hands this list to SetLinkEnd, and Reservations wraps this
        /// same instance, so changes made here show through it.
        /// </summary>
        internal ObservableCollection<SimpleReservation> _reservations = new ObservableCollection<SimpleReservation>();

        public SimpleResource()
        {
            Reservations = new ReadOnlyObservableCollection<SimpleReservation>(_reservations);
        }

        public string Name
        {
            get { return _name; }
            set { SetValue(ref _name, value, "Name"); }
        }

        public ReadOnlyCollection<SimpleReservation> Reservations { get; private set; }
    }
}
