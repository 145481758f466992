using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using PeachEntityFramework.ContextGenerator.Core.ExtensionClasses;
using PeachEntityFramework.ContextGenerator.Core.Structure.Queries;

namespace PeachEntityFramework.Core
{
    /// <summary>
    /// The rows of a view. Each enumeration reads the rows afresh, so LINQ to objects works on
    /// current data.
    /// </summary>
    public class View<T> : IEnumerable<T>
    {
        protected IDBContextProvider Context { get; }

        public View(IDBContextProvider context) => Context = context;

        public IEnumerator<T> GetEnumerator() => Query(SqlQueries.Select(typeof(T)), new List<object?>()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected List<T> Query(string sql, List<object?> values)
        {
            using var connection = Context.OpenConnection();
            using var command = Command(connection, sql, values);
            using var reader = command.ExecuteReader();
            var columns = typeof(T).DbColumns();
            var rows = new List<T>();
            while (reader.Read())
            {
                var row = Activator.CreateInstance<T>();
                foreach (var column in columns)
                {
                    column.Property.SetValue(row, column.FromDb(reader[column.Name]));
                }
                rows.Add(row);
            }
            return rows;
        }

        protected static DbCommand Command(DbConnection connection, string sql, List<object?> values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Count; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }

    /// <summary>
    /// The rows of a table, with reads by key, writes, and validation against the column attributes.
    /// Add and Update raise the entity's static Inserted and Updated events.
    /// </summary>
    public class Table<T> : View<T>
    {
        public Table(IDBContextProvider context) : base(context) { }

        /// <summary>The row with this key (one value per key column, in declared order), or null.</summary>
        public T Get(params object[] key)
        {
            var (sql, values) = SqlQueries.SelectByKey(typeof(T), key);
            return Query(sql, values).FirstOrDefault()!;
        }

        /// <summary>Inserts the row, sets its identity from the database and returns it.</summary>
        public T Add(T item)
        {
            var (sql, values) = SqlQueries.Insert(typeof(T), item);
            var identity = typeof(T).DbColumns().FirstOrDefault(c => c.Identity != null);
            using (var connection = Context.OpenConnection())
            using (var command = Command(connection, sql, values))
            {
                if (identity == null)
                {
                    command.ExecuteNonQuery();
                }
                else
                {
                    identity.Property.SetValue(item, identity.FromDb(command.ExecuteScalar()));
                }
            }
            Raise("Inserted", item);
            return item;
        }

        public T Update(T item)
        {
            Execute(SqlQueries.Update(typeof(T), item));
            Raise("Updated", item);
            return item;
        }

        public void Remove(T item) => Execute(SqlQueries.Delete(typeof(T), item));

        /// <summary>
        /// Field name → message for each required column left null (identity and defaulted columns
        /// aside) and each string longer than its column.
        /// </summary>
        public Dictionary<string, string> Validate(T item)
        {
            var errors = new Dictionary<string, string>();
            foreach (var column in typeof(T).DbColumns())
            {
                var value = column.Property.GetValue(item);
                if (value == null && !column.IsNullable && column.Identity == null && column.DefaultValue == null)
                {
                    errors[column.Property.Name] = $"{column.Property.Name} is required.";
                }
                else if (value is string text && column.Length != null && text.Length > column.Length)
                {
                    errors[column.Property.Name] = $"{column.Property.Name} may not be longer than {column.Length} characters.";
                }
            }
            return errors;
        }

        private void Execute((string Sql, List<object?> Values) statement)
        {
            using var connection = Context.OpenConnection();
            using var command = Command(connection, statement.Sql, statement.Values);
            command.ExecuteNonQuery();
        }

        private static void Raise(string eventName, T item)
        {
            var handler = typeof(T).GetField(eventName, BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null) as Delegate;
            handler?.DynamicInvoke(null, new List<T> { item });
        }
    }

    /// <summary>A link table keyed by several columns; Get takes one value per key column.</summary>
    public class AssociativeTable<T> : Table<T>
    {
        public AssociativeTable(IDBContextProvider context) : base(context) { }
    }
}
