/*
 * Turns a sequence of reservations into one comma-separated label for a chart bar. Each entry
 * names the reservation's resource or its activity, as the converter parameter selects.
 * ConvertToString treats the two known reservation types alike and falls back to ToString for any
 * other item. The IValueConverter entry point checks the target type and the input first, and
 * conversion back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Converter used to show a list of reservations in a Gantt chart bar.
    /// </summary>
    public class ReservationsConverter : IValueConverter
    {
        /// <summary>
        /// Show for every reservation its resource name.
        /// </summary>
        /// <param name="reservations"></param>
        /// <returns></returns>
        internal static string ConvertToString(System.Collections.IEnumerable reservations, bool resources)
        {
            StringBuilder sb = new StringBuilder();
            // The flag puts a comma before every item except the first, so three items give
            // "A,B,C" with no trailing separator.
            bool first = true;
            foreach (var item in reservations)
            {
                if (!first)
                {
                    sb.Append(",");
                }
                else
                {
                    first = false;
                }
                // An item whose selected end is null still takes its slot between commas, adding
                // only its units or nothing, as in "A,,C".
                SimpleReservation sr = item as SimpleReservation;
                if (sr != null)
                {
                    if (resources && sr.Resource != null)
                    {
                        sb.Append(sr.Resource.Name);
                    }
                    else if (!resources && sr.Activity != null)
                    {
                        sb.Append(sr.Activity.Name);
                    }
                    // Units other than exactly 1 are appended in brackets as a whole percentage,
                    // so 0.5 shows as fifty percent. The formatting uses the current thread
                    // culture, not the converter's culture argument.
                    if (sr.Units != 1f)
                    {
                        sb.AppendFormat("({0:p0})", sr.Units);
                    }
                }
                else
                {
                    SchedulingReservation a = item as SchedulingReservation;
                    if (a != null)
                    {
                        if (resources && a.Resource != null)
                        {
                            sb.Append(a.Resource.Name);
                        }
                        else if (!resources && a.Activity != null)
                        {
                            sb.Append(a.Activity.Name);
                        }
                        if (a.Units != 1f)
                        {
                            sb.AppendFormat("({0:p0})", a.Units);
                        }
                    }
                    else
                    {
                        sb.Append(item.ToString());
                    }
                }
            }
            return sb.ToString();
        }
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only string targets are served. UnsetValue tells the binding that no value was
            // produced, so the binding falls back to its fallback or default value.
            if (targetType != typeof(string))
            {
                return DependencyProperty.UnsetValue;
            }
            var reservations = value as System.Collections.IEnumerable;
            if (reservations == null)
            {
                // Null, e.g. before the data is loaded, shows as an empty label.
                return value == null ? string.Empty : value.ToString();
            }
            else
            {
                // A parameter of exactly "a" shows resource names. Any other parameter, including
                // null, shows activity names.
                return ConvertToString(reservations, parameter as string == "a");
            }
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
