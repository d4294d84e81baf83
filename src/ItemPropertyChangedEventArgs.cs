using System.ComponentModel;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// A property change of an item, raised by the model collection that holds the item.
    /// </summary>
    public class ItemPropertyChangedEventArgs : PropertyChangedEventArgs
    {
        public ItemPropertyChangedEventArgs(object item, string propertyName)
            : base(propertyName)
        {
            Item = item;
        }

        /// <summary>
        /// The item whose property changed.
        /// </summary>
        public object Item { get; private set; }
    }
}
