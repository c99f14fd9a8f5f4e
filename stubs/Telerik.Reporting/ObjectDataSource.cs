// Replacement for the unserved Telerik.Reporting library: a data source over a plain .NET object.
using System.Collections;
using System.Reflection;

namespace Telerik.Reporting
{
    public class ObjectDataSource
    {
        /// <summary>The object that holds the data: a sequence of rows, or an object whose DataMember gives them.</summary>
        public object DataSource { get; set; }

        /// <summary>Name of a property or parameterless method of DataSource that gives the rows; empty for DataSource itself.</summary>
        public string DataMember { get; set; }

        /// <summary>The rows: DataSource (or its DataMember) as a sequence; a single object is one row.</summary>
        public IEnumerable GetData()
        {
            var data = DataSource;
            if (data != null && !string.IsNullOrEmpty(DataMember))
            {
                const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
                var type = data as Type ?? data.GetType();
                var target = data is Type ? null : data;
                var property = type.GetProperty(DataMember, flags);
                var method = property == null ? type.GetMethod(DataMember, flags, Type.EmptyTypes) : null;
                if (property == null && method == null)
                {
                    throw new InvalidOperationException($"'{type.Name}' has no property or method '{DataMember}'.");
                }

                data = property != null ? property.GetValue(target) : method.Invoke(target, null);
            }

            return AsRows(data);
        }

        internal static IEnumerable AsRows(object data)
        {
            return data switch
            {
                null => Array.Empty<object>(),
                string => new[] { data },
                IEnumerable rows => rows,
                _ => new[] { data }
            };
        }
    }
}
