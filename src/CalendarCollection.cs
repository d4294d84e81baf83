/*
 * Keeps a model's calendar list limited to base calendars and blocks the removal of calendars
 * still in use. Insert and set reject calendars that are not base calendars. Remove, set and clear
 * first check the outgoing calendars and throw ArgumentException before the list changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ILOG.Controls.Gantt.Data
{
	class CalendarCollection : System.Collections.ObjectModel.ObservableCollection<WorkCalendar>
	{
		ProjectSchedulingModel _model;
		internal CalendarCollection(ProjectSchedulingModel model)
		{
			_model = model;
		}

		void CheckBase(WorkCalendar value)
		{
			if (!value.IsBaseCalendar)
				throw new ArgumentException("calendar must be a base calendar");
		}

		void CheckRemove(WorkCalendar cal)
		{
			CheckRemove(new WorkCalendar[] { cal });
		}

		void CheckRemove(IEnumerable<WorkCalendar> cals)
		{
			var calSet = new HashSet<WorkCalendar>();

			foreach (var cal in cals)
			{
				if (cal == _model.Calendar)
					throw new ArgumentException("Cannot remove project calendar from collection");
				calSet.Add(cal);
			}

			// Resources are matched through the base of their calendar, activities by their own
			// calendar directly.
			if (_model.Resources.Any(res => calSet.Contains(res.Calendar.BaseCalendar)))
				throw new ArgumentException("calendar is used by a resource");
			if (_model.Activities.Any(act => calSet.Contains(act.Calendar)))
				throw new ArgumentException("calendar is used by an activity");
		}

		protected override void ClearItems()
		{
			// One calendar that is in use blocks clearing the whole collection.
			CheckRemove(this);
			base.ClearItems();
		}

		protected override void InsertItem(int index, WorkCalendar item)
		{
			CheckBase(item);
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			CheckRemove(this[index]);
			base.RemoveItem(index);
		}

		protected override void SetItem(int index, ILOG.Controls.Gantt.Data.WorkCalendar item)
		{
			CheckBase(item);
			// The replaced calendar is checked even when the new item is the same calendar, so it
			// still fails if that calendar is in use.
			CheckRemove(this[index]); // remove old
			base.SetItem(index, item);
		}
	}
}
