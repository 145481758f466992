/*
 * Models the request and response of a DataTables grid using server-side processing, and applies
 * its search, sort and paging to an in-memory sequence. Columns are matched to properties of T by
 * their Data name, ignoring case. Count and Where both run the same Filter, so calling both
 * enumerates the source and searches every row twice.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace PeachEntityFramework.JQueryDataTables
{
    /// <summary>What a DataTables grid posts for server-side processing.</summary>
    public class JqdtParams
    {
        /// <summary>
        /// Draw is echoed back in Result.draw so the grid can match each response to its request.
        /// </summary>
        public int Draw { get; set; }
        public int Start { get; set; }
        /// <summary>Rows per page; -1 asks for every row.</summary>
        public int Length { get; set; } = -1;
        public JqdtSearch Search { get; set; } = new();
        public List<JqdtOrder> Order { get; set; } = new();
        public List<JqdtColumn> Columns { get; set; } = new();
    }

    public class JqdtSearch
    {
        public string? Value { get; set; }
    }

    public class JqdtOrder
    {
        /// <summary>
        /// An index into JqdtParams.Columns, not a property name.
        /// </summary>
        public int Column { get; set; }
        public string? Dir { get; set; }
    }

    public class JqdtColumn
    {
        public string? Data { get; set; }
        public bool Searchable { get; set; } = true;
        public bool Orderable { get; set; } = true;
    }

    /// <summary>What a DataTables grid reads back.</summary>
    public class Result
    {
        /// <summary>
        /// The lowercase names match the JSON field names the grid reads.
        /// </summary>
        public int draw { get; set; }
        public int recordsTotal { get; set; }
        public int recordsFiltered { get; set; }
        public object data { get; set; } = Array.Empty<object>();
    }

    public static class JqdtExtensions
    {
        /// <summary>How many rows match the grid's search.</summary>
        public static int Count<T>(this IEnumerable<T> rows, JqdtParams model) => Filter(rows, model).Count();

        /// <summary>The rows matching the grid's search, in its order, for its page.</summary>
        public static IEnumerable<T> Where<T>(this IEnumerable<T> rows, JqdtParams model)
        {
            var result = Filter(rows, model);
            IOrderedEnumerable<T>? ordered = null;
            foreach (var order in model.Order)
            {
                // An order entry is skipped when its index is past the end of Columns, its column
                // is not orderable, or no property matches. For example, Column 5 with three
                // columns sorts nothing.
                var property = Property<T>(order.Column < model.Columns.Count && model.Columns[order.Column].Orderable ? model.Columns[order.Column].Data : null);
                if (property == null) continue;
                Func<T, object?> key = row => property.GetValue(row);
                var descending = string.Equals(order.Dir, "desc", StringComparison.OrdinalIgnoreCase);
                // The first usable entry starts the sort and later ones refine it, so entry order
                // sets priority. Any Dir other than desc, including null, sorts ascending.
                ordered = ordered == null
                    ? (descending ? result.OrderByDescending(key) : result.OrderBy(key))
                    : (descending ? ordered.ThenByDescending(key) : ordered.ThenBy(key));
            }
            result = ordered ?? result;
            // A negative Start counts as 0. Start 20 with Length 10 returns rows 21 to 30 of the
            // filtered, sorted rows.
            result = result.Skip(Math.Max(model.Start, 0));
            // Length -1, or any other negative value, returns every remaining row.
            return model.Length < 0 ? result : result.Take(model.Length);
        }

        /// <summary>Case-insensitive match of the search text against the searchable columns.</summary>
        private static IEnumerable<T> Filter<T>(IEnumerable<T> rows, JqdtParams model)
        {
            var text = model.Search?.Value;
            // Blank or missing search text leaves the rows unfiltered.
            if (string.IsNullOrWhiteSpace(text)) return rows;
            // Columns whose Data names no property are left out of the search.
            var properties = model.Columns.Where(c => c.Searchable).Select(c => Property<T>(c.Data)).Where(p => p != null).ToList();
            // A row matches when any searchable property's invariant-culture text contains the
            // search text, ignoring case. Null values never match.
            return rows.Where(row => properties.Any(p =>
                Convert.ToString(p!.GetValue(row), CultureInfo.InvariantCulture)?.Contains(text, StringComparison.OrdinalIgnoreCase) == true));
        }

        /// <summary>
        /// Returns the first property whose name matches ignoring case, or null when no name is
        /// given.
        /// </summary>
        private static System.Reflection.PropertyInfo? Property<T>(string? name) => string.IsNullOrEmpty(name)
            ? null
            : typeof(T).GetProperties().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
