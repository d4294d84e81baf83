using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Base class for a scheduling element belonging to a model : task/resource/user defined type. It helps to split up
    /// a Gantt chart model with the rest of the user data.
    /// Notice that this class is not required in order to use the Gantt chart.
    /// It is just simpler!
    /// The framework gives an alternative to use the MVVM inheritance pattern.
    /// For example a model may aggregate activities, resources, constraints and reservations, and instead of using the GanttModel framework,
    /// the user may manually update the collections in response to events.
    /// 
    /// </summary>
    public abstract class GanttData : INotifyPropertyChanged, IPropertyChangedCallbackProvider
    {
        #region INotifyPropertyChanged Members

        /// <summary>
        /// This flag is true only while OnPropertyChanged is dispatching. Handlers removed during
        /// that time are recorded so the rest of the dispatch skips them.
        /// </summary>
        private bool _invokingPropertyChanged;

        private event PropertyChangedEventHandler _propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                // The invocation list captured before dispatch still holds a handler removed by an
                // earlier handler, so it is marked to be skipped.
                if (_invokingPropertyChanged)
                {
                    _delegatesRemoveDuringInvocation.Add(value);
                }
                _propertyChanged -= value;
            }
        }

        protected virtual void OnPropertyChanged(string name)
        {
            // A handler may raise a change in turn; the nested dispatch leaves the outer one's
            // flag and removals as they were.
            bool nested = _invokingPropertyChanged;
            try
            {
                _invokingPropertyChanged = true;
                if (_propertyChanged != null)
                {
                    // This is a snapshot: handlers added during dispatch are first called on the
                    // next notification.
                    var delegates = _propertyChanged.GetInvocationList();
                    Object[] args = { this, new PropertyChangedEventArgs(name) };
                    foreach (var del in delegates)
                    {
                        if (!_delegatesRemoveDuringInvocation.Contains(del))
                        {
                            // DynamicInvoke wraps an exception thrown by a handler in
                            // TargetInvocationException.
                            del.DynamicInvoke(args);
                        }
                    }
                }
            }
            finally
            {
                // Reset even when a handler throws, so later removals are not recorded and skipped
                // forever.
                _invokingPropertyChanged = nested;
                if (!nested)
                    _delegatesRemoveDuringInvocation.Clear();
            }
            // The model callback runs after all ordinary listeners, and it is skipped when a
            // handler throws.
            NotifyParentCollection(name);
        }

        private void NotifyParentCollection(string name)
        {
            if (((IPropertyChangedCallbackProvider)this).PropertyChangedCallback != null)
            {
                ((IPropertyChangedCallbackProvider)this).PropertyChangedCallback(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        #region IPropertyChangedCallbackProvider Members

        /// <summary>
        /// This single slot is set by GanttModel; assigning it replaces any previous callback.
        /// </summary>
        EventHandler<PropertyChangedEventArgs> IPropertyChangedCallbackProvider.PropertyChangedCallback
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Sets the field of a property and raises its change when the value differs.
        /// </summary>
        internal void SetValue<V>(ref V field, V value, string name)
        {
            if (!EqualityComparer<V>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Sets an end of a link (a constraint's activity, a reservation's activity or resource):
        /// this item leaves the links list of the old end and joins the one of the new end.
        /// </summary>
        internal void SetLinkEnd<E>(ref E field, E value, Func<E, System.Collections.IList> links, string name) where E : class
        {
            if (field != value)
            {
                if (field != null)
                {
                    links(field).Remove(this);
                }
                field = value;
                if (field != null)
                {
                    links(field).Add(this);
                }
                OnPropertyChanged(name);
            }
        }

        private List<Delegate> _delegatesRemoveDuringInvocation = new List<Delegate>();
    }

    /// <summary>
    /// This class is the base class for a hierarchy of activities (tasks) or resources. The hierarchy here is tree-like,
    /// whereas the GanttModel provides to collections of these GanttDatas.
    /// </summary>
    public class HierarchicalGanttData<T> : GanttData where T : HierarchicalGanttData<T>
    {
        private T _parent;
        private ObservableCollection<T> _children;
        private ReadOnlyObservableCollection<T> _childrenReadOnly;

        private delegate IEnumerable<TT> GetChildren<TT>(TT obj);
        /// <summary>
        /// The field is static, so there is one delegate per closed type T.
        /// </summary>
        static GetChildren<T> getChildren = (T t) => { return t.Children; };

        /// <summary>
        /// The flattened collection of children.
        /// </summary>
        public IEnumerable<T> AllChildren
        {
            get
            {
                // Depth-first, each parent before its descendants, e.g. children A(A1, A2) and B
                // give A, A1, A2, B. The result is lazy and reflects the tree at the time it is
                // enumerated.
                return Flatten(Children, getChildren);
            }
        }

        private static ReadOnlyCollection<T> EmptyCollection = new ReadOnlyCollection<T>(new T[0]);

        /// <summary>
        /// The list of children. This implementation does not allow changing the list
        /// by adding or removing elements. The Parent property of every child must be changed instset.
        /// </summary>
        public ReadOnlyCollection<T> Children
        {
            get
            {
                // The child list is created on first access, even for a leaf.
                EnsureChildren();
                return _childrenReadOnly;
            }
        }

        /// <summary>
        /// Allows a subclass to modify the set of children nodes of an activity or resource.
        /// </summary>
        /// <param name="a"></param>
        protected virtual void AddChild(T a)
        {
            EnsureChildren();
            _children.Add(a);
            OnPropertyChanged("Children");
        }

        /// <summary>
        /// Allows a subclass to modify the set of children nodes of an activity or resource.
        /// </summary>
        /// <param name="a"></param>
        protected virtual void RemoveChild(T a)
        {
            EnsureChildren();
            _children.Remove(a);
            OnPropertyChanged("Children");
        }

        /// <summary>
        /// The parent node of this node (null if this node is a root node).
        /// This implementation modifies the list of children by side-effect.
        /// At the end of a transaction, the user must reinstall the parent nodes.
        /// For this, from a Gantt model, the user must run a Scheduler, simply installing
        /// the toplevel activities of resources into the ScheduleData (GanttModel.RootActivities)  .
        /// </summary>
        public T Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // The comparison is by reference, so assigning the same parent is a no-op and
                // raises nothing. The old parent drops this node before the new parent gains it;
                // each raises "Children", then this node raises "Parent".
                if (!Object.ReferenceEquals(_parent, value))
                {
                    if (_parent != null)
                    {
                        _parent.RemoveChild((T)this);
                    }
                    _parent = value;
                    if (_parent != null)
                    {
                        _parent.AddChild((T)this);
                    }
                    OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// For culture detection of the hierarchy (cycle detection).
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool IsAnAncestorOf(T value)
        {
            // Walks upward from value. A node is not its own ancestor: x.IsAnAncestorOf(x) is
            // false for a tree without loops.
            if (value.Parent == this)
            {
                return true;
            }
            else if (value.Parent == null)
            {
                return false;
            }
            else
            {
                return IsAnAncestorOf(value.Parent);
            }
        }

        private void EnsureChildren()
        {
            if (_children == null)
            {
                _children = new ObservableCollection<T>();
                _childrenReadOnly = new ReadOnlyObservableCollection<T>(_children);
            }
        }

        /// <summary>
        /// Nested iterators are used, one per tree level, so the recursion depth equals the depth
        /// of the tree.
        /// </summary>
        private static IEnumerable<T> Flatten(IEnumerable<T> objs, GetChildren<T> children)
        {
            foreach (T obj in objs)
            {
                yield return obj;
                if (children != null)
                {
                    IEnumerable<T> subobjs = Flatten(children(obj), children);
                    foreach (T subobj in subobjs)
                    {
                        yield return subobj;
                    }
                }
            }
        }
    }
}
