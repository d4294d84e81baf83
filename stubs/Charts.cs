// Stand-in for the chart controls of the Gantt chart library (a renderer, not rebuilt here).
// It holds just what the data layer sets on a chart and what its XAML templates set; it draws
// nothing.
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ILOG.Controls.Gantt
{
    /// <summary>
    /// Stand-in: rows from ItemsSource, a table of Columns and bars of BarDefinitions.
    /// </summary>
    public class HierarchyChart : Control
    {
        public static readonly DependencyProperty GridCalendarProperty =
            DependencyProperty.Register("GridCalendar", typeof(object), typeof(HierarchyChart));

        public IEnumerable ItemsSource { get; set; }

        public ObservableCollection<BarDefinition> BarDefinitions { get; } = new ObservableCollection<BarDefinition>();

        public ObservableCollection<TreeTableColumn> Columns { get; } = new ObservableCollection<TreeTableColumn>();
    }

    /// <summary>
    /// Stand-in: a row per activity, with links between them.
    /// </summary>
    public class GanttChart : HierarchyChart
    {
        public IEnumerable ConstraintsSource { get; set; }

        public BindingBase ConstraintTypeBinding { get; set; }

        public string ConstraintOriginPropertyName { get; set; }

        public string ConstraintDestinationPropertyName { get; set; }

        public BindingBase ParentBinding { get; set; }
    }

    /// <summary>
    /// Stand-in: a row per resource, with a bar per time item of the row.
    /// </summary>
    public class ScheduleChart : HierarchyChart
    {
        public BindingBase TimeItemsBinding { get; set; }
    }

    /// <summary>
    /// Stand-in: a column of the chart's table.
    /// </summary>
    public class TreeTableColumn
    {
        public object Header { get; set; }

        public BindingBase Binding { get; set; }
    }

    /// <summary>
    /// Stand-in: how a bar is placed and labelled.
    /// </summary>
    public class BarDefinition
    {
        public BindingBase StartBinding { get; set; }

        public BindingBase EndBinding { get; set; }

        public BindingBase LabelBinding { get; set; }
    }
}
