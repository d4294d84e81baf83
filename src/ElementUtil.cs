using System;
using System.IO;
using System.Windows.Markup;

namespace ILOG.Controls.Gantt.Data
{
    /// <summary>
    /// Loads the XAML embedded in this assembly.
    /// </summary>
    internal static class ElementUtil
    {
        /// <summary>
        /// Reads the manifest resource <paramref name="name"/> of the assembly of
        /// <paramref name="type"/> as XAML.
        /// </summary>
        public static object LoadXamlFromResource(Type type, string name)
        {
            using (Stream stream = type.Assembly.GetManifestResourceStream(name))
            {
                return XamlReader.Load(stream);
            }
        }
    }
}
