using System.Collections;
using System.ComponentModel;
using System.Globalization;
using LanviTia.WpfHelpers.Data;
using Telerik.Reporting;

namespace LanviTia.Gen7.Swimming.WpfCommon.ReportData
{
    /// <summary>
    /// A report as the viewer, the printer and the PDF export show it: its title, its parameters, and its rows as
    /// text under the public properties of the row objects as columns.
    /// </summary>
    public sealed class ReportTable
    {
        private ReportTable(string title, IReadOnlyList<string> parameters, IReadOnlyList<string> columns,
            IReadOnlyList<string[]> rows)
        {
            Title = title;
            Parameters = parameters;
            Columns = columns;
            Rows = rows;
        }

        public string Title { get; }

        /// <summary>"Name: value" for each parameter with a value.</summary>
        public IReadOnlyList<string> Parameters { get; }

        public IReadOnlyList<string> Columns { get; }

        public IReadOnlyList<string[]> Rows { get; }

        /// <summary>Applies the data source and the parameter values to the report and reads its rows.</summary>
        public static ReportTable From(ReportViewerData data)
        {
            ArgumentNullException.ThrowIfNull(data);
            var report = data.ReportInstance ?? new Report { Name = data.ReportName };
            if (data.DataSource != null)
            {
                report.DataSource = data.DataSource;
            }

            foreach (var (name, value) in data.ReportParameters)
            {
                var parameter = report.ReportParameters[name];
                if (parameter == null)
                {
                    report.ReportParameters.Add(new ReportParameter(name, value));
                }
                else
                {
                    parameter.Value = value;
                }
            }

            var rows = report.GetData().Cast<object>().ToList();
            var first = rows.FirstOrDefault(r => r != null);
            var properties = first == null || first is string || first.GetType().IsPrimitive
                ? null
                : TypeDescriptor.GetProperties(first).Cast<PropertyDescriptor>().Where(p => !IsList(p.PropertyType)).ToList();
            var columns = properties?.Select(p => p.DisplayName).ToList() ?? ["Value"];
            var cells = rows.Select(row => properties == null
                    ? new[] { Text(row) }
                    : properties.Select(p => row == null ? string.Empty : Text(p.GetValue(row))).ToArray())
                .ToList();
            var parameters = report.ReportParameters.Where(p => p.Value != null).Select(p => $"{p.Name}: {Text(p.Value)}").ToList();
            return new ReportTable(data.ReportName ?? report.Name, parameters, columns, cells);
        }

        private static bool IsList(Type type) => type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type);

        private static string Text(object value) => Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
    }
}
