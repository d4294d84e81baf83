using System.Collections.ObjectModel;
using System.ComponentModel;

namespace ILOG.Controls.Gantt.Data
{
    partial class ReadOnlyObservableCollection<T>
    {
        /// <summary>
        /// A read-only view of the list that relays its collection and property changes.
        /// </summary>
        public ReadOnlyObservableCollection(ObservableCollection<T> list)
            : base(list)
        {
            list.CollectionChanged += HandleCollectionChanged;
            ((INotifyPropertyChanged)list).PropertyChanged += HandlePropertyChanged;
        }
    }
}
