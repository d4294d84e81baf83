using System;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace ILOG.Controls.Gantt.Data
{
	/// <summary>
	/// Maps a base calendar to its name and back, looking the name up in the model reached through
	/// the edited object.
	/// </summary>
	class BaseCalendarsTypeConverter : TypeConverter
	{
		/// <summary>
		/// Returns null for a missing context or for any instance type not listed, and ConvertFrom
		/// then falls back to the base converter.
		/// </summary>
		private static ProjectSchedulingModel ModelFromContext(ITypeDescriptorContext context)
		{
			if (context == null)
				return null;

			object instance = context.Instance;
			ProjectSchedulingModel model = null;
			if (instance is ProjectSchedulingModel)
				model = (ProjectSchedulingModel)instance;
			else if (instance is SchedulingResource)
				model = ((SchedulingResource)instance).GanttModel;
			else if (instance is SchedulingActivity)
				model = ((SchedulingActivity)instance).GanttModel;
			else if (instance is SchedulingReservation)
				model = ((SchedulingReservation)instance).GanttModel;
			else if (instance is SchedulingConstraint)
				model = ((SchedulingConstraint)instance).GanttModel;

			return model;
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
				return true;
			return base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			if (value is string)
			{
				var model = ModelFromContext(context);
				if (model != null)
				{
					// The first calendar whose name matches exactly, case included, is returned;
					// with duplicate names the later ones are never found.
					foreach (var cal in model.BaseCalendars)
						if (cal.CalendarName == (string)value)
							return cal;
				}
			}

			// Reached when the name is unknown or no model is found, so the base converter handles
			// (and usually rejects) the string.
			return base.ConvertFrom(context, culture, value);
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof(string))
				return true;
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// The value is cast without a check, so anything that is not a WorkCalendar fails here
			// with an InvalidCastException. Null, for no calendar, goes to the base converter,
			// which gives an empty string.
			if (destinationType == typeof(string) && value != null)
				return ((WorkCalendar)value).CalendarName;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}


	/// <summary>
	/// Used internally for type conversions
	/// </summary>
	public class WorkDurationConverter : System.ComponentModel.TypeConverter
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public WorkDurationConverter() : base()
		{
		}

		/// <summary>
		/// Tests whether we support converting from <paramref name="sourceType"/>.
		/// </summary>
		/// <param name="context">context for conversion</param>
		/// <param name="sourceType">Type for conversion, if it is string, then we support it.</param>
		/// <returns></returns>
		public override bool CanConvertFrom(
			ITypeDescriptorContext context,
			Type sourceType)
		{
			// text only
			if (sourceType == typeof(string))
				return true;
			else
				return base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Tests whether we support converting to <paramref name="destinationType"/>
		/// </summary>
		/// <param name="context">context for conversion</param>
		/// <param name="destinationType">Type to convert into, if string, then we support it.</param>
		/// <returns></returns>
		public override bool CanConvertTo(
			ITypeDescriptorContext context,
			Type destinationType)
		{
			// only to text
			if (destinationType == typeof(string))
				return true;
			else
				return base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Converts from the string representation (pretty time span) to a timespan .
		/// </summary>
		/// <param name="context">context for conversion</param>
		/// <param name="culture">Culture used to parse the unit strings.</param>
		/// <param name="value">value to convert, it must be string to be recognized.</param>
		/// <returns></returns>
		public override object ConvertFrom(
			ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture,
			object value)
		{
			// convert from string
			if (value is string)
				return ParsePrettyTimeSpan(GetModel(context), (string)value, culture);
			else
				return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Same lookup as the calendar converter, with the activity and resource tests in the other
		/// order; a null result makes parsing and printing use the default working time settings.
		/// </summary>
		ProjectSchedulingModel GetModel(ITypeDescriptorContext context)
		{
			if (context == null || context.Instance == null)
				return null;

			object instance = context.Instance;
			if (instance is ProjectSchedulingModel)
				return instance as ProjectSchedulingModel;
			else if (instance is SchedulingActivity)
				return (instance as SchedulingActivity).GanttModel;
			else if (instance is SchedulingResource)
				return (instance as SchedulingResource).GanttModel;
			else if (instance is SchedulingConstraint)
				return (instance as SchedulingConstraint).GanttModel;
			else if (instance is SchedulingReservation)
				return (instance as SchedulingReservation).GanttModel;
			return null;
		}

		/// <summary>
		/// Overrides the ConvertTo method of <see cref="System.ComponentModel.TypeConverter"/>.
		/// </summary>
		/// <param name="context">context</param>
		/// <param name="culture">Culture used to print the unit strings.</param>
		/// <param name="value">value to convert, it must be a <see cref="System.TimeSpan"/> to be recognized.</param>
		/// <param name="destinationType">Type to convert to, it must be <see cref="System.String"/>.</param>
		/// <returns></returns>
		public override object ConvertTo(
			ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture,
			object value,
			Type destinationType)
		{
			if (destinationType == null)
				throw new ArgumentNullException("destinationType");

			// convert to string
			if (destinationType == typeof(string) && value is TimeSpan)
				return PrettyTimeSpan(GetModel(context), (TimeSpan)value, culture);
			else
				return base.ConvertTo(context, culture, value, destinationType);
		}


		/// <summary>
		/// The suffix is cut by length only and not compared, so the caller must have already
		/// matched it; for example "2.5d" with suffix "d" parses "2.5" in the given culture.
		/// </summary>
		internal static double GetDoubleFromString(string s, string suffix, System.Globalization.CultureInfo info)
		{
			s = s.Substring(0, s.Length - suffix.Length);
			return Double.Parse(s, info);
		}

		/// <summary>
		/// Parse the pretty time span
		/// </summary>
		/// <param name="model">Model providing the working time settings, or null for the defaults</param>
		/// <param name="s">String to parse</param>
		/// <param name="info">Culture to use to parse the unit string</param>
		/// <returns></returns>
		public static TimeSpan ParsePrettyTimeSpan(ProjectSchedulingModel model,
			string s, CultureInfo info)
		{
			// The model's minutes per day, minutes per week and days per month decide how units
			// such as days, weeks and months become a TimeSpan, so the same text can give
			// different spans in different models.
			double minpday = model != null ? model.MinutesPerDay : TimeSpanConverter.DefaultMinutesPerDay;
			double minpweek = model != null ? model.MinutesPerWeek : TimeSpanConverter.DefaultMinutesPerWeek;
			double dayspermonth = model != null ? model.DaysPerMonth : TimeSpanConverter.DefaultDaysPerMonth;
			return TimeSpanConverter.ParsePrettyTimeSpan(s, info, minpday, minpweek, dayspermonth);
		}

		/// <summary>
		/// Pretty print (convert to string) a <see cref="System.TimeSpan"/>.
		/// </summary>
		/// <param name="model">Model providing the working time settings, or null for the defaults</param>
		/// <param name="ts">Timespan</param>
		/// <param name="info">Culture used to pretty print the unit string</param>
		/// <returns></returns>
		public static string PrettyTimeSpan(ProjectSchedulingModel model, TimeSpan ts, CultureInfo info)
		{
			// These must use the same settings as parsing so that printing a value and parsing the
			// text back give the same span.
			double minpday = model != null ? model.MinutesPerDay : TimeSpanConverter.DefaultMinutesPerDay;
			double minpweek = model != null ? model.MinutesPerWeek : TimeSpanConverter.DefaultMinutesPerWeek;
			double dayspermonth = model != null ? model.DaysPerMonth : TimeSpanConverter.DefaultDaysPerMonth;
			return TimeSpanConverter.PrettyTimeSpan(ts, info, minpday, minpweek, dayspermonth);
		}
	}
}
