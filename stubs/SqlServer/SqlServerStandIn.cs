// STAND-IN, not the real thing: SQLite (Microsoft.Data.Sqlite) plays SQL Server for this program
// here, where no SQL Server can be had. A connection string whose Data Source is a .db file comes
// here. The connection gets SCOPE_IDENTITY(), GETDATE() and GETUTCDATE() as functions, and a dacpac's
// tables, columns, keys, defaults and views (read back with DacFx's model API) are applied as SQLite
// objects. Foreign keys are not applied.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.SqlServer.Dac;
using Microsoft.SqlServer.Dac.Model;

namespace Peach.Stubs.SqlServer
{
    public static class SqlServerStandIn
    {
        public static bool Handles(string? connectionString) =>
            !string.IsNullOrEmpty(connectionString) &&
            new SqlConnectionStringBuilder(connectionString).DataSource.EndsWith(".db", StringComparison.OrdinalIgnoreCase);

        public static DbConnection Open(string connectionString)
        {
            var file = new SqlConnectionStringBuilder(connectionString).DataSource;
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file }.ToString());
            connection.Open();
            // This gives SQLite's last inserted rowid for the connection. It changes on an insert
            // into any rowid table and is 0 before any insert, unlike SQL Server's SCOPE_IDENTITY,
            // which follows only identity inserts in the current scope and gives NULL when there
            // was none.
            connection.CreateFunction("SCOPE_IDENTITY", () => SQLitePCL.raw.sqlite3_last_insert_rowid(connection.Handle), isDeterministic: false);
            // GETDATE and GETUTCDATE give text built from the .NET clock, with trailing zero
            // fraction digits dropped, where SQL Server returns a datetime value.
            connection.CreateFunction("GETDATE", () => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture), isDeterministic: false);
            connection.CreateFunction("GETUTCDATE", () => DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", CultureInfo.InvariantCulture), isDeterministic: false);
            return connection;
        }

        public static bool IsDeploymentNeeded(string connectionString, string dacpacPath)
        {
            using var connection = Open(connectionString);
            return Statements(connection, dacpacPath).Count > 0;
        }

        public static void Deploy(string connectionString, string dacpacPath)
        {
            using var connection = Open(connectionString);
            foreach (var sql in Statements(connection, dacpacPath))
            {
                using var command = connection.CreateCommand();
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>What the database lacks of the dacpac: whole tables, columns, and views.</summary>
        private static List<string> Statements(DbConnection connection, string dacpacPath)
        {
            using var model = TSqlModel.LoadFromDacpac(dacpacPath, new ModelLoadOptions(DacSchemaModelStorageType.Memory, loadAsScriptBackedModel: false));
            var defaults = model.GetObjects(DacQueryScopes.UserDefined, DefaultConstraint.TypeClass)
                .ToDictionary(d => d.GetReferenced(DefaultConstraint.TargetColumn).Single().Name.ToString(),
                              d => d.GetProperty(DefaultConstraint.Expression)?.ToString());
            var keys = model.GetObjects(DacQueryScopes.UserDefined, PrimaryKeyConstraint.TypeClass)
                .ToDictionary(k => k.GetReferenced(PrimaryKeyConstraint.Host).Single().Name.ToString(),
                              k => k.GetReferenced(PrimaryKeyConstraint.Columns).Select(c => c.Name.Parts.Last()).ToList());
            var statements = new List<string>();
            foreach (var table in model.GetObjects(DacQueryScopes.UserDefined, Table.TypeClass))
            {
                var name = table.Name.Parts.Last();
                var existing = Columns(connection, name);
                var key = keys.GetValueOrDefault(table.Name.ToString()) ?? new List<string>();
                var columns = table.GetReferenced(Table.Columns).Select(c => new
                {
                    Name = c.Name.Parts.Last(),
                    Sql = ColumnSql(c, defaults.GetValueOrDefault(c.Name.ToString()), key.Count == 1 && key[0] == c.Name.Parts.Last()),
                }).ToList();
                if (existing.Count == 0)
                {
                    var lines = columns.Select(c => c.Sql).ToList();
                    if (key.Count > 1 || (key.Count == 1 && !columns.First(c => c.Name == key[0]).Sql.Contains("PRIMARY KEY")))
                    {
                        lines.Add($"PRIMARY KEY ({string.Join(", ", key.Select(k => $"[{k}]"))})");
                    }
                    statements.Add($"CREATE TABLE [{name}] ({string.Join(", ", lines)})");
                }
                else
                {
                    // Only missing columns are added. A column whose type, nullability or default
                    // changed is left as it is, and so is an existing view, where a DacFx
                    // deployment would alter them.
                    statements.AddRange(columns.Where(c => !existing.Contains(c.Name)).Select(c => $"ALTER TABLE [{name}] ADD COLUMN {c.Sql}"));
                }
            }
            foreach (var view in model.GetObjects(DacQueryScopes.UserDefined, View.TypeClass))
            {
                var name = view.Name.Parts.Last();
                if (Columns(connection, name).Count == 0 && view.TryGetScript(out var script))
                {
                    statements.Add(Regex.Replace(script, @"\[dbo\]\.", "", RegexOptions.IgnoreCase));
                }
            }
            return statements;
        }

        private static string ColumnSql(TSqlObject column, string? defaultExpression, bool soleKey)
        {
            var name = column.Name.Parts.Last();
            if (column.GetProperty<bool>(Column.IsIdentity))
            {
                // Every identity column becomes a SQLite INTEGER rowid key, whatever its SQL type,
                // seed or increment.
                return $"[{name}] INTEGER PRIMARY KEY AUTOINCREMENT";
            }
            var type = column.GetReferenced(Column.DataType).Single().Name.Parts.Last();
            var length = !column.GetProperty<bool>(Column.IsMax) && column.GetProperty<int>(Column.Length) > 0 ? $"({column.GetProperty<int>(Column.Length)})" : "";
            return $"[{name}] {type}{length}" +
                   (column.GetProperty<bool>(Column.Nullable) ? " NULL" : " NOT NULL") +
                   (soleKey ? " PRIMARY KEY" : "") +
                   (defaultExpression == null ? "" : $" DEFAULT ({defaultExpression})");
        }

        private static HashSet<string> Columns(DbConnection connection, string table)
        {
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT name FROM pragma_table_info(@p0)";
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@p0";
            parameter.Value = table;
            command.Parameters.Add(parameter);
            using var reader = command.ExecuteReader();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            while (reader.Read()) names.Add(reader.GetString(0));
            return names;
        }
    }
}
