using System;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Implemented by the collections of a GanttModel: relays the property changes of their items,
    /// and brackets a run that changes many items (a scheduling run) in a property change session.
    /// </summary>
    public interface INotifyItemPropertyChanged
    {
        event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        event EventHandler PropertyChangeSessionStarted;

        event EventHandler PropertyChangeSessionFinished;

        bool InPropertyChangeSession { get; }
    }
}
