// Replacement for the unserved Telerik.Reporting library: a named report parameter and the collection of them.
using System.Collections.ObjectModel;

namespace Telerik.Reporting
{
    public class ReportParameter
    {
        public ReportParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ReportParameterCollection : Collection<ReportParameter>
    {
        /// <summary>The parameter with this name (ignoring case), or null.</summary>
        public ReportParameter this[string name] =>
            this.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
