/*
 * Builds the parameterized T-SQL for selecting, inserting, updating and deleting mapped entities,
 * and the DDL for each schema entry. Names come from EntityTypeExtensions and are bracket-quoted.
 * Row values travel only in the returned list, where list position i matches @pi in the text.
 * SelectByKey, Update, Delete and KeyFilter all use the key order of DbKeys, so callers must pass
 * key values in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeachEntityFramework.ContextGenerator.Core.ExtensionClasses;

namespace PeachEntityFramework.ContextGenerator.Core.Structure.Queries
{
    /// <summary>
    /// Writes the T-SQL the tables run: bracket-quoted names and @p0, @p1 … parameters in the order
    /// of the values handed back with each statement.
    /// </summary>
    public static class SqlQueries
    {
        /// <summary>
        /// A closing bracket is doubled so it cannot end the quoted name, e.g. a]b becomes [a]]b].
        /// </summary>
        public static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        /// <summary>
        /// Lists every mapped column by name rather than using *, in DbColumns order.
        /// </summary>
        public static string Select(Type entity) =>
            $"SELECT {string.Join(", ", entity.DbColumns().Select(c => Quote(c.Name)))} FROM {Quote(entity.DbName())}";

        public static (string Sql, List<object?> Values) SelectByKey(Type entity, object[] key)
        {
            var (where, values) = KeyFilter(entity, key);
            return ($"{Select(entity)} WHERE {where}", values);
        }

        /// <summary>
        /// Leaves out the identity column, and a column with a default whose value is null or an
        /// unset date, so the database fills it. Reads the new identity back with SCOPE_IDENTITY().
        /// </summary>
        public static (string Sql, List<object?> Values) Insert(Type entity, object item)
        {
            // An identity column is always left out. A column with a default is kept only when the
            // item sets it, so a DateTime left at default(DateTime) is dropped and the database
            // default applies.
            var columns = entity.DbColumns()
                .Where(c => c.Identity == null)
                .Where(c => c.DefaultValue == null || !IsUnset(c.Property.GetValue(item)))
                .ToList();
            // Values are read in the same order as the remaining columns, so @p0 gets the first
            // kept column's value.
            var values = columns.Select(c => c.Property.GetValue(item)).ToList();
            var sql = $"INSERT INTO {Quote(entity.DbName())} ({string.Join(", ", columns.Select(c => Quote(c.Name)))}) " +
                      $"VALUES ({string.Join(", ", columns.Select((c, i) => "@p" + i))})";
            // The identity query is appended whenever the entity has any identity column.
            // SCOPE_IDENTITY returns the value created in the same scope, cast to bigint.
            if (entity.DbColumns().Any(c => c.Identity != null))
            {
                sql += "; SELECT CAST(SCOPE_IDENTITY() AS bigint)";
            }
            return (sql, values);
        }

        public static (string Sql, List<object?> Values) Update(Type entity, object item)
        {
            // Keys and the identity column are never set. Every other mapped column is written,
            // nulls included.
            var columns = entity.DbColumns().Where(c => !c.IsKey && c.Identity == null).ToList();
            var values = columns.Select(c => c.Property.GetValue(item)).ToList();
            var keys = entity.DbKeys().ToList();
            // Key parameters are numbered after the SET values. With three SET columns and one
            // key, the key is @p3.
            var where = string.Join(" AND ", keys.Select((k, i) => $"{Quote(k.Name)} = @p{values.Count + i}"));
            // Key values are appended after the SET values, so their list positions match that
            // numbering.
            values.AddRange(keys.Select(k => k.Property.GetValue(item)));
            return ($"UPDATE {Quote(entity.DbName())} SET {string.Join(", ", columns.Select((c, i) => $"{Quote(c.Name)} = @p{i}"))} WHERE {where}", values);
        }

        public static (string Sql, List<object?> Values) Delete(Type entity, object item)
        {
            // Reads the item's own key values in DbKeys order and passes them through KeyFilter.
            var (where, values) = KeyFilter(entity, entity.DbKeys().Select(k => k.Property.GetValue(item)!).ToArray());
            return ($"DELETE FROM {Quote(entity.DbName())} WHERE {where}", values);
        }

        /// <summary>CREATE TABLE, or CREATE VIEW, for one schema entry.</summary>
        public static string Create(TableSchema table)
        {
            // Both parts are bracket-quoted. TABLE_SCHEMA is dbo unless the entry sets another
            // schema.
            var name = $"{Quote(table.TABLE_SCHEMA)}.{Quote(table.TABLE_NAME)}";
            if (table.VIEW_DEFINITION != null)
            {
                // The view definition is inserted as written, with no quoting.
                return $"CREATE VIEW {name} AS {table.VIEW_DEFINITION}";
            }
            // Length renders as (max) for -1, (n) for a positive value and nothing for null, so
            // varchar with 50 gives varchar(50). Each default gets a constraint named DF_ plus
            // table and column.
            var lines = table.Fields.Select(f =>
                $"{Quote(f.COLUMN_NAME)} {f.DATA_TYPE}" +
                (f.CHARACTER_MAXIMUM_LENGTH == null ? "" : f.CHARACTER_MAXIMUM_LENGTH < 0 ? "(max)" : $"({f.CHARACTER_MAXIMUM_LENGTH})") +
                (f.IS_IDENTITY ? $" IDENTITY({f.IDENTITY_SEED},{f.IDENTITY_INCREMENT})" : "") +
                (f.IS_NULLABLE ? " NULL" : " NOT NULL") +
                (f.COLUMN_DEFAULT == null ? "" : $" CONSTRAINT {Quote($"DF_{table.TABLE_NAME}_{f.COLUMN_NAME}")} DEFAULT ({f.COLUMN_DEFAULT})")).ToList();
            // Primary key and foreign key constraints follow the column lines inside the same
            // CREATE TABLE.
            lines.AddRange(table.Indexes.Where(i => i.IsPrimaryKey).Select(i =>
                $"CONSTRAINT {Quote(i.Name)} PRIMARY KEY ({string.Join(", ", i.Columns.Select(Quote))})"));
            // The referenced table is always qualified with this table's own schema.
            lines.AddRange(table.Fields.Where(f => f.REFERENCED_TABLE != null).Select(f =>
                $"CONSTRAINT {Quote($"FK_{table.TABLE_NAME}_{f.COLUMN_NAME}")} FOREIGN KEY ({Quote(f.COLUMN_NAME)}) " +
                $"REFERENCES {Quote(table.TABLE_SCHEMA)}.{Quote(f.REFERENCED_TABLE!)} ({Quote(f.REFERENCED_COLUMN!)})"));
            return $"CREATE TABLE {name} ({string.Join(", ", lines)})";
        }

        private static (string Where, List<object?> Values) KeyFilter(Type entity, object[] key)
        {
            var keys = entity.DbKeys().ToList();
            // Values bind by position: the first value goes to @p0, matching the first key from
            // DbKeys.
            return (string.Join(" AND ", keys.Select((k, i) => $"{Quote(k.Name)} = @p{i}")), key.Cast<object?>().ToList());
        }

        /// <summary>
        /// Only null and the default DateTime count as unset. Values like 0 or false are real
        /// values and get inserted.
        /// </summary>
        private static bool IsUnset(object? value) => value == null || (value is DateTime date && date == default);
    }
}
