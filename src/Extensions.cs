using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Specialized;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Extensions to initialize a Gantt chart or a Schedule chart with the predefined models.
    /// </summary>
    /// <since>v4.0</since>
    public static class GanttChartExtensions
    {
        /// <summary>
        /// Columns and bars come from the template. Rows are the activities, links are the
        /// constraints, and the grid calendar follows the model's Calendar property.
        /// </summary>
        public static void InitializeFrom(this GanttChart chart, ProjectSchedulingModel model)
        {
            InitializeFrom(chart, "ProjectSchedulingModelTemplate.xaml");
            chart.ItemsSource = model.Activities;
            chart.ConstraintsSource = model.Constraints;
            // The explicit Source makes the binding read Calendar from the model itself, not from
            // the chart's DataContext.
            chart.SetBinding(GanttChart.GridCalendarProperty, new Binding("Calendar") { Source = model });
        }

        public static void InitializeFrom(this ScheduleChart chart, ProjectSchedulingModel model)
        {
            InitializeFrom(chart, "ProjectSchedulingModelTemplateForScheduleChart.xaml");
            chart.ItemsSource = model.Resources;
            // The bars of each row come from a property named Reservations, so the resource type
            // must expose one.
            chart.TimeItemsBinding = new Binding("Reservations");
            chart.SetBinding(HierarchyChart.GridCalendarProperty, new Binding("Calendar") { Source = model });
        }

        /// <summary>
        /// No calendar binding is set here, unlike the project model.
        /// </summary>
        public static void InitializeFrom(this GanttChart chart, SimpleGanttModel model)
        {
            InitializeFrom (chart, "SimpleGanttModelTemplate.xaml");
            chart.ItemsSource = model.Activities;
            chart.ConstraintsSource = model.Constraints;
        }

        /// <summary>
        /// Resource edition is not supported.
        /// </summary>
        public static void InitializeFrom(this ScheduleChart chart, SimpleGanttModel model)
        {
            InitializeFrom(chart, "SimpleGanttModelTemplateForScheduleChart.xaml");
            chart.ItemsSource = model.Resources;
            chart.TimeItemsBinding = new Binding("Reservations");

        }

        private static void InitializeFrom(ScheduleChart chart, string templateName)
        {
            ScheduleChart template = GetTemplate(templateName) as ScheduleChart;
            // remind that we cannot change an existing collection, we have to remove/add items
            InitializeColumns(template, chart);
            InitializeBars(template, chart);
        }

        private static void InitializeFrom(GanttChart chart, string templateName)
        {
            GanttChart template = GetTemplate(templateName) as GanttChart;
            // remind that we cannot change an existing collection, we have to remove/add items
            InitializeColumns(template, chart);
            InitializeBars(template, chart);
            // These names must match the members of the model's constraint type (Type,
            // FromActivity, ToActivity) and the activity's Parent property.
            chart.ConstraintTypeBinding = new Binding("Type");
            chart.ConstraintOriginPropertyName = "FromActivity";
            chart.ConstraintDestinationPropertyName = "ToActivity";
            chart.ParentBinding = new Binding("Parent");
        }

        /// <summary>
        /// Load a chart template from one of the XAML resources of the Data directory
        /// of this assembly.
        /// </summary>
        /// <param name="templateName"></param>
        /// <returns></returns>
        private static HierarchyChart GetTemplate(string templateName)
        {
            // This is a manifest resource name, the namespace followed by the file name, e.g.
            // "ILOG.Controls.Gantt.Data.SimpleGanttModelTemplate.xaml".
            var uriString = "ILOG.Controls.Gantt.Data." + templateName;
            return ElementUtil.LoadXamlFromResource(typeof(GanttChartExtensions), uriString) as HierarchyChart;
        }

        /// <summary>
        /// Does the same steps as InitializeFrom for any HierarchyChart, but sets no constraint or
        /// parent bindings.
        /// </summary>
        private static void InitializeChart(string templateName, HierarchyChart chart)
        {
            HierarchyChart template = GetTemplate(templateName);
            // remind that we cannot change an existing collection, we have to remove/add items
            InitializeColumns(template, chart);
            InitializeBars(template, chart);
        }
        private static void InitializeBars(HierarchyChart template, HierarchyChart chart)
        {
            // Existing definitions of the chart are dropped, not merged with the template's.
            chart.BarDefinitions.Clear();
            // This is a snapshot, because the template collection is modified inside the loop and
            // enumerating it directly would throw.
            BarDefinition[] bs = template.BarDefinitions.ToArray();
            foreach (BarDefinition bdef in bs)
            {
                // The definition is removed from the template before it is added, so it never
                // belongs to two charts at once.
                template.BarDefinitions.Remove(bdef);
                chart.BarDefinitions.Add(bdef);
            }
        }

        private static void InitializeColumns(HierarchyChart template, HierarchyChart chart)
        {
            // Same rule as for bars: the chart's columns are replaced, and the snapshot allows
            // removal from the template while looping.
            chart.Columns.Clear();
            TreeTableColumn[] cs = template.Columns.ToArray();
            foreach (TreeTableColumn col in cs)
            {
                template.Columns.Remove(col);
                chart.Columns.Add(col);
            }
        }
    }

    /// <summary>
    /// A bug in .net 4.0 causes an exception after deserializing
    /// a collection. By using an intermediate class, this pb is avoided.
    /// MS says that this bug has been corrected in .net 4.5, but
    /// launching Visual Studio 2010 designer on a file containing
    /// a ScheduleChart referencing a custom model type does not work.
    /// </summary>
    partial class ReadOnlyObservableCollection<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnCollectionChanged(e);
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e);
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            var ev = CollectionChanged;
            if (ev != null)
            {
                ev(this, args);
            }
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            var ev = PropertyChanged;
            if (ev != null)
            {
                ev(this, args);
            }
        }
    }
}
