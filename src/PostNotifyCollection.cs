/*
 * Extends an observable collection with three additions: a second collection-change event that
 * fires only after every ordinary CollectionChanged handler has returned, a relay for property
 * changes of contained items, and a nested session counter with start and finish events.
 * GanttModel listens to the late event to maintain its membership tables and item callbacks, and
 * it forwards item property changes through OnItemPropertyChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// This class provides a barrier notification between property changed notification and collection changed notification.
    /// </summary>
    class PostNotifyCollection<T> : ObservableCollection<T>, INotifyItemPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler PostCollectionChanged;

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Bound views and other CollectionChanged handlers see the change first.
            // PostCollectionChanged subscribers run afterwards, once the base reentrancy block is
            // released, so a handler here may change the collection again.
            base.OnCollectionChanged(e);
            if (PostCollectionChanged != null)
            {
                PostCollectionChanged(this, e);
            }
        }

        public event EventHandler PropertyChangeSessionStarted;
        public event EventHandler PropertyChangeSessionFinished;

        public bool InPropertyChangeSession
        {
            get { return _inSession > 0; }
        }

        public event EventHandler<ItemPropertyChangedEventArgs> ItemPropertyChanged;

        public void OnItemPropertyChanged(ItemPropertyChangedEventArgs args)
        {
            if (ItemPropertyChanged != null)
            {
                ItemPropertyChanged(this, args);
            }
        }

        public void StartSession()
        {
            // Sessions nest, and only the outermost pair raises events. For example, two
            // StartSession calls followed by two EndSession calls raise Started once, on the first
            // start, and Finished once, on the last end.
            _inSession++;
            if (_inSession == 1)
            {
                if (PropertyChangeSessionStarted != null)
                {
                    PropertyChangeSessionStarted(this, EventArgs.Empty);
                }
            }
        }

        public void EndSession()
        {
            _inSession--;
            if (_inSession == 0)
            {
                if (PropertyChangeSessionFinished != null)
                {
                    PropertyChangeSessionFinished(this, EventArgs.Empty);
                }
            }
        }

        int _inSession;

    }
}
