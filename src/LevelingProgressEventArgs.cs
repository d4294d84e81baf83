using System;

namespace ILOG.Controls.Gantt.Data
{
	/// <summary>
	/// Access information about a progress in the leveling process.
	/// <seealso cref="ILOG.Controls.Gantt.Data.LevelingProgressEventHandler"/>
	/// </summary>
	public class LevelingProgressEventArgs : System.EventArgs
	{
		/// <summary>
		/// Progress, error, resource and date are set from inside the assembly; handlers can only
		/// read them, while Skip is the one value they may write back.
		/// </summary>
		internal float progress;
		internal bool error;
		internal SchedulingResource resource;
		/// <summary>
		/// Skip is read back by the leveller after the handler returns, so it only has an effect
		/// while the event is being raised.
		/// </summary>
		bool skip;
		internal System.DateTime date;
		/// <summary>
		/// Only progress is set here; the resource, date and error fields keep their defaults
		/// (null, the minimum DateTime, false) unless assigned later.
		/// </summary>
		internal LevelingProgressEventArgs(float progress)
		{
			this.progress = progress;
		}

		/// <summary>
		/// True to skip the current resource overallocation. Can be set for resource over-allocation only.
		/// Note that setting this to true may leave remaining overallocations. 
		/// </summary>
		public bool Skip
		{
			get { return skip; }
			set { skip = value; }
		}

		/// <summary>
		/// Overallocated resource preventing leveling to progress.
		/// </summary>
		public SchedulingResource OverallocatedResource
		{
			get { return resource; }
		}

		/// <summary>
		/// Overallocation date.
		/// </summary>
		public DateTime OverallocationDate
		{
			get { return date; }
		}

		/// <summary>
		/// True if the resource leveling cannot be resolved with the current day interval used for resource leveling.
		/// </summary>
		public bool CannotResolve
		{
			get { return error; }
		}

		/// <summary>
		/// Progress in percentage
		/// </summary>
		public float PercentComplete
		{
			get { return progress; }
		}
	}


	/// <summary>
	/// Progress event handler.
	/// <seealso cref="ILOG.Controls.Gantt.Data.LevelingProgressEventArgs"/>
	/// </summary>
	public delegate void LevelingProgressEventHandler(object source, LevelingProgressEventArgs e);
}
