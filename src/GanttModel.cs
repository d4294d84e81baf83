using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// This class allows to build a Gantt chart and a Schedule chart for any types of model data, depending the fact
    /// that the schedule model is consistent with scheduling algorithms such as the chronological scheduling,
    /// or just a schedule description model (IJmplemented bu the SimpleGanttModel class for instance).
    /// A model is made of four collections: a collection of activities, a collection of resources,
    /// a collection of constraints, and a lection of reservations.
    /// Activities and resources are the main hierarchical items of  the scheduling model. They may be of any
    /// type : not necessarily a class of the model. Constraints and reservations depend on the underlying
    /// scheduling model, and the user specifies the runtime constraint and reservation types accordingly.
    /// </summary>
    public class GanttModel<ACTIVITY, CONSTRAINT, RESOURCE, RESERVATION>
    {
        /// <summary>
        /// Each collection has a dictionary that serves as the set of items currently in the model.
        /// The bool is always true and only key presence counts.
        /// </summary>
        private PostNotifyCollection<ACTIVITY> _activities;
        private PostNotifyCollection<RESOURCE> _resources;
        private PostNotifyCollection<CONSTRAINT> _constraints;
        private PostNotifyCollection<RESERVATION> _reservations;

        private Dictionary<ACTIVITY, bool> _tasksInModel;
        private Dictionary<RESOURCE, bool> _resourcesInModel;
        private Dictionary<CONSTRAINT, bool> _constraintsInModel;
        private Dictionary<RESERVATION, bool> _assignmentsInModel;

        public GanttModel()
        {
            _activities = new PostNotifyCollection<ACTIVITY>();
            _resources = new PostNotifyCollection<RESOURCE>();
            _constraints = new PostNotifyCollection<CONSTRAINT>();
            _reservations = new PostNotifyCollection<RESERVATION>();
            _tasksInModel = new Dictionary<ACTIVITY, bool>();
            _resourcesInModel = new Dictionary<RESOURCE, bool>();
            _constraintsInModel = new Dictionary<CONSTRAINT, bool>();
            _assignmentsInModel = new Dictionary<RESERVATION, bool>();
            // The handlers hang on PostCollectionChanged, which fires after every ordinary
            // CollectionChanged listener has already seen the change.
            _activities.PostCollectionChanged += new NotifyCollectionChangedEventHandler(_tasks_PostCollectionChanged);
            _resources.PostCollectionChanged += new NotifyCollectionChangedEventHandler(_resources_PostCollectionChanged);
            _constraints.PostCollectionChanged += new NotifyCollectionChangedEventHandler(_constraints_PostCollectionChanged);
            _reservations.PostCollectionChanged += new NotifyCollectionChangedEventHandler(_assignments_PostCollectionChanged);
        }

        /// <summary>
        /// Colection of activities belonging to the model.
        /// Every activity of the collection is either the root of an hierarchy, or belongs to a hierarchy.
        /// The subclass instance must respect this assumption.
        /// ACTIVITY be a class, structure, but it may not be an enumerator since they are final.
        /// </summary>
        public ObservableCollection<ACTIVITY> Activities
        {
            get
            {
                return _activities;
            }
        }

        /// <summary>
        /// Colection of resources belonging to the model.
        /// Every resource of the collection is either the root of an hierarchy, or belongs to a hierarchy.
        /// RESOURCE be a class, structure, but it may not be an enumerator or an array.
        /// </summary>
        public ObservableCollection<RESOURCE> Resources
        {
            get
            {
                return _resources;
            }
        }

        /// <summary>
        /// Collection of constraints belonging to the model.
        /// CONSTRAINT is sharable in multiple models, and we may have bidirectional references
        /// between an activity (resp. resource), and a constraint.
        /// </summary>
        public ObservableCollection<CONSTRAINT> Constraints
        {
            get
            {
                return _constraints;
            }
        }

        /// <summary>
        /// A collection of quantity/activity/resource assignments.
        /// RESERVATION is a structure or a class.
        /// </summary>
        public ObservableCollection<RESERVATION> Reservations
        {
            get
            {
                return _reservations;
            }
        }

        /// <summary>
        /// Turns a collection change into the add and remove callbacks and keeps inModel in step
        /// with the list. Replace is handled as remove then add, so an item replaced by itself is
        /// detached and then attached again.
        /// </summary>
        private void NotifyCollectionChanged<T>(PostNotifyCollection<T> list, NotifyCollectionChangedEventArgs e,
                                                CollectionChangedCallback<T> itemAdded, CollectionChangedCallback<T> itemRemoved, IDictionary<T, bool> inModel)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    NotifyAddItem<T>(list, e.NewItems.Cast<T>(), itemAdded, inModel);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    NotifyRemoveItem<T>(list, e.OldItems.Cast<T>(), itemRemoved, inModel);
                    break;
                case NotifyCollectionChangedAction.Replace:
                    NotifyRemoveItem<T>(list, e.OldItems.Cast<T>(), itemRemoved, inModel);
                    NotifyAddItem<T>(list, e.NewItems.Cast<T>(), itemAdded, inModel);
                    break;
                // Reset carries no item lists, so the current contents are compared with inModel.
                // Unknown items are new and known items that are absent are missing, e.g. Clear()
                // on {A, B} reports both A and B as removed.
                case NotifyCollectionChangedAction.Reset:
                    Dictionary<T, bool> processedTasks = new Dictionary<T,bool>();
                    List<T> newTasks = new List<T>();
                    foreach (var item in list)
                    {
                        if (!inModel.ContainsKey(item))
                        {
                            newTasks.Add(item);
                        }
                        else
                        {
                            // Add throws if the same known item appears twice in the list.
                            processedTasks.Add(item, true);
                        }
                    }
                    // Missing items are collected first, because NotifyRemoveItem changes inModel
                    // and enumerating its Keys at the same time would throw.
                    List<T> missingTasks = new List<T>();
                    foreach (var item in inModel.Keys)
                    {
                        if (!processedTasks.ContainsKey(item))
                        {
                            missingTasks.Add(item);
                        }
                    }
                    // Removals come before additions, so subclass cleanup runs before new items
                    // are announced.
                    NotifyRemoveItem<T>(list, missingTasks, itemRemoved, inModel);
                    NotifyAddItem<T>(list, newTasks, itemAdded, inModel);
                    break;
            }
        }

        /// <summary>
        /// The collection already holds the items when this runs, because the event fires after the
        /// change. An item already in the model throws ArgumentException; items handled before it
        /// stay registered and itemAdded is not called.
        /// </summary>
        private void NotifyAddItem<T>(PostNotifyCollection<T> list, IEnumerable<T> items, CollectionChangedCallback<T> itemAdded, IDictionary<T, bool> inModel)
        {
            foreach (var item in items)
            {
                if (inModel.ContainsKey(item))
                {
                    throw new ArgumentException("Entity " + item.ToString() + " already added into the model.");
                }
                inModel.Add(item, true);
                // An item takes exactly one route: the callback slot for providers, otherwise an
                // event subscription. A change is therefore relayed once, and assigning the slot
                // replaces any earlier callback.
                if (item is IPropertyChangedCallbackProvider)
                {
                    ((IPropertyChangedCallbackProvider)item).PropertyChangedCallback = GanttModel_PropertyChanged<T>;
                }
                else if (item is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged += GanttModel_PropertyChanged<T>;
                }
            }
            // The callback gets a materialized list rather than the lazy Cast over the event's
            // item lists.
            itemAdded(items.ToList());
        }

        private void NotifyRemoveItem<T>(PostNotifyCollection<T> list, IEnumerable<T> items, CollectionChangedCallback<T> itemRemoved, IDictionary<T, bool> inModel)
        {
            foreach (var item in items)
            {
                // Removing a key that is not present is a no-op for the dictionary.
                inModel.Remove(item);
                // A provider item relays to only one model at a time: the single callback slot
                // is cleared only when it holds this model's callback.
                if (item is IPropertyChangedCallbackProvider)
                {
                    var provider = (IPropertyChangedCallbackProvider)item;
                    if (provider.PropertyChangedCallback == (EventHandler<PropertyChangedEventArgs>)GanttModel_PropertyChanged<T>)
                        provider.PropertyChangedCallback = null;
                }
                else if (item is INotifyPropertyChanged)
                {
                    ((INotifyPropertyChanged)item).PropertyChanged -= GanttModel_PropertyChanged<T>;
                }
            }
            itemRemoved(items.ToList());
        }

        /// <summary>
        /// Routing is by T, the item type of the collection the item was added to, so a change
        /// reaches that collection even when type arguments share a base type. If two type
        /// arguments are the same class, the first matching branch wins.
        /// </summary>
        void GanttModel_PropertyChanged<T>(object sender, PropertyChangedEventArgs e)
        {
            if (typeof(T) == typeof(ACTIVITY))
            {
                OnItemPropertyChanged(_activities, (ACTIVITY)sender, e.PropertyName);
            }
            else if (typeof(T) == typeof(RESOURCE))
            {
                OnItemPropertyChanged(_resources, (RESOURCE)sender, e.PropertyName);
            }
            else if (typeof(T) == typeof(CONSTRAINT))
            {
                OnItemPropertyChanged(_constraints, (CONSTRAINT)sender, e.PropertyName);
            }
            else if (typeof(T) == typeof(RESERVATION))
            {
                OnItemPropertyChanged(_reservations, (RESERVATION)sender, e.PropertyName);
            }
        }

        /// <summary>
        /// The event is raised on the collection that owns the item, so listeners of that
        /// collection see property changes of its items.
        /// </summary>
        private void OnItemPropertyChanged<T>(PostNotifyCollection<T> collection, T item, String propertyName)
        {
            // providing a custom event to the postnotifycollection
            // this leads to perform a barrier in their collection changed event if property changed events occur.
            collection.OnItemPropertyChanged(new ItemPropertyChangedEventArgs(item, propertyName));
        }

        // re-declare the delegate with type parameter, for the convenience of implementation
        private delegate void CollectionChangedCallback<T>(IList<T> list);

        private void _assignments_PostCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChanged<RESERVATION>(sender as PostNotifyCollection<RESERVATION>, e, ReservationsAdded, ReservationsRemoved, _assignmentsInModel);
        }

        private void _constraints_PostCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChanged<CONSTRAINT>(sender as PostNotifyCollection<CONSTRAINT>, e, ConstraintsAdded, ConstraintsRemoved, _constraintsInModel);
        }

        private void _resources_PostCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChanged<RESOURCE>(sender as PostNotifyCollection<RESOURCE>, e, ResourcesAdded, ResourcesRemoved, _resourcesInModel);
        }

        private void _tasks_PostCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyCollectionChanged<ACTIVITY>(sender as PostNotifyCollection<ACTIVITY>, e, ActivitiesAdded, ActivitiesRemoved, _tasksInModel);
        }

        public bool IsInModel(ACTIVITY activity)
        {
            return _tasksInModel.ContainsKey(activity);
        }

        public bool IsInModel(RESOURCE resource)
        {
            return _resourcesInModel.ContainsKey(resource);
        }

        public bool IsInModel(CONSTRAINT constraint)
        {
            return _constraintsInModel.ContainsKey(constraint);
        }

        public bool IsInModel(RESERVATION reservation)
        {
            return _assignmentsInModel.ContainsKey(reservation);
        }

        #region Callbacks, to be overriden by subclasses

        /// <summary>
        /// These hooks run after inModel has been updated and the change handlers attached or
        /// detached. The defaults do nothing.
        /// </summary>
        protected virtual void ActivitiesAdded(IList<ACTIVITY> activities)
        {
        }
        protected virtual void ActivitiesRemoved(IList<ACTIVITY> activities)
        {
        }

        protected virtual void ResourcesAdded(IList<RESOURCE> resources)
        {
        }
        protected virtual void ResourcesRemoved(IList<RESOURCE> resources)
        {
        }

        protected virtual void ConstraintsAdded(IList<CONSTRAINT> constraints)
        {
        }
        protected virtual void ConstraintsRemoved(IList<CONSTRAINT> constraints)
        {
        }

        protected virtual void ReservationsAdded(IList<RESERVATION> reservations)
        {
        }
        protected virtual void ReservationsRemoved(IList<RESERVATION> reservations)
        {
        }
        #endregion

    }
}
