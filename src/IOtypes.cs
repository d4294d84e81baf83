using System;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Format with wich lag is displayed and entered.
    /// </summary>
	public enum LagFormat
	{
        /// <summary>
        /// Lag is expressed using a duration.
        /// </summary>
		Duration,
        /// <summary>
        /// Lag is expressed using an ellapsed duration.
        /// </summary>
		EllapsedDuration,
        /// <summary>
        /// Lag is expressed using a percentage.
        /// </summary>
		Percentage,
        /// <summary>
        /// Lag is expressed using an ellapsed percentage.
        /// </summary>
		EllapsedPercentage
	}

    /// <summary>
    /// Link type of a constraint between two activities: which end of the predecessor
    /// (the first word) bounds which end of the successor (the last word).
    /// </summary>
	public enum ConstraintType
	{
        /// <summary>
        /// The successor starts after the predecessor ends.
        /// </summary>
		EndToStart,
        /// <summary>
        /// The successor starts after the predecessor starts.
        /// </summary>
		StartToStart,
        /// <summary>
        /// The successor ends after the predecessor ends.
        /// </summary>
		EndToEnd,
        /// <summary>
        /// The successor ends after the predecessor starts.
        /// </summary>
		StartToEnd
	}

    /// <summary>
    /// Activity constraint type
    /// </summary>
	public enum ActivityConstraintType
    {
        /// <summary>
        /// As soon as possible constraint
        /// </summary>
        AsSoonAsPossible,
        /// <summary>
        /// As late as possible constraint
        /// </summary>
        AsLateAsPossible,
        /// <summary>
        /// Finish no later than constraint
        /// </summary>
        FinishNoLaterThan,
        /// <summary>
        /// Finish no earlier than constraint
        /// </summary>
        FinishNoEarlierThan,
        /// <summary>
        /// Start no earlier than constraint
        /// </summary>
        StartNoEarlierThan,
        /// <summary>
        /// Start no later than constraint
        /// </summary>
        StartNoLaterThan,
        /// <summary>
        /// Finish on constraint
        /// </summary>
        FinishOn,
        /// <summary>
        /// Start on constraint
        /// </summary>
        StartOn
    }

    /// <summary>
    /// One of Material (for resources with quantity) or Work (for
    /// resources with capacity or availability).
    /// </summary>
    public enum ResourceType
    {
        /// <summary>
        /// If a work resource is selected, then 
        /// its capacity is used to calculate the duration
        /// of the tasks which use it.
        /// </summary>
        Work,
        /// <summary>
        /// If a material resource is selected, then 
        /// its value is considered to be always 1.
        /// </summary>
        Material
    }

	/// <summary>
	/// Implemented by objects which are bindable inot a tree view.
	/// </summary>
	public interface IPropertyChangedCallbackProvider
	{
		/// <summary>
		/// Callback which should be called when a data property changes.
		/// The tree should implement ISchedulingDataTreeModel.
		/// </summary>
		EventHandler<System.ComponentModel.PropertyChangedEventArgs> PropertyChangedCallback { get; set; }
	}
}
