using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Veldabex.DataAccess
{
    /// <summary>
    /// Helpers for building parameters and reading rows.
    /// </summary>
    public static class DbUtil
    {
        /// <summary>
        /// A table-valued parameter of type dbo.typeIntList.
        /// </summary>
        public static SqlParameter Param(string name, List<int> values)
        {
            return ListParam(name, values, "dbo.typeIntList");
        }

        /// <summary>
        /// A table-valued parameter of type dbo.typeGuidList.
        /// </summary>
        public static SqlParameter Param(string name, List<Guid> values)
        {
            return ListParam(name, values, "dbo.typeGuidList");
        }

        /// <summary>
        /// A table-valued parameter of type dbo.typeStringList.
        /// </summary>
        public static SqlParameter Param(string name, List<string> values)
        {
            return ListParam(name, values, "dbo.typeStringList");
        }

        private static SqlParameter ListParam<T>(string name, List<T> values, string typeName)
        {
            return new SqlParameter(name, SqlDbType.Structured) { TypeName = typeName, Value = values?.ConvertToDataTable("value") };
        }

        /// <summary>
        /// Puts the values into a table with one column of the given name, one row per value.
        /// </summary>
        public static DataTable ConvertToDataTable<T>(this IEnumerable<T> values, string column)
        {
            var table = new DataTable();
            table.Columns.Add(column, typeof(T));
            foreach (var value in values)
            {
                table.Rows.Add(value);
            }

            return table;
        }

        /// <summary>
        /// Returns a column's value, or defaultValue when the row has no such column or it is
        /// NULL.
        /// </summary>
        public static T GetColumnValue<T>(this DataRow row, string column, T defaultValue = default(T))
        {
            if (!row.Table.Columns.Contains(column) || row.IsNull(column))
            {
                return defaultValue;
            }

            return (T)row[column];
        }

        /// <summary>
        /// Splits a name filter such as "Lee, Ann" or "Ann Lee" at its first comma or space into
        /// two patterns; the second is null for a single word, both are null for no filter. With
        /// wildcards each pattern is wrapped in "%" for LIKE.
        /// </summary>
        public static Tuple<string, string> SplitSeachPattern(string pattern, bool wildcards)
        {
            if (string.IsNullOrWhiteSpace(pattern))
            {
                return Tuple.Create<string, string>(null, null);
            }

            var parts = pattern.Trim().Split(new[] { ',', ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            Func<string, string> wrap = part => wildcards ? "%" + part.Trim() + "%" : part.Trim();
            return Tuple.Create(wrap(parts[0]), parts.Length > 1 ? wrap(parts[1]) : null);
        }
    }
}
