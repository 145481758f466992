/*
 * Maps entity classes to TableSchema entries by reflection, which SqlQueries.Create then turns
 * into CREATE TABLE or CREATE VIEW statements. Table name, columns, keys and view definition come
 * from EntityTypeExtensions and its attributes. Each property's CLR type is mapped to a SQL Server
 * type here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PeachEntityFramework.ContextGenerator.Core.Attributes;
using PeachEntityFramework.ContextGenerator.Core.ExtensionClasses;
using PeachEntityFramework.ContextGenerator.Core.Structure;

namespace PeachClassFramwork.Core
{
    /// <summary>
    /// Reads table and view schemas from entity classes and their column attributes.
    /// </summary>
    public static class SchemaGenerator
    {
        /// <summary>
        /// Keeps the input order. One unsupported property type in any class aborts the whole list
        /// with NotSupportedException.
        /// </summary>
        public static List<TableSchema> ReadSchemaFromTypes(List<Type> types) => types.Select(ReadSchema).ToList();

        private static TableSchema ReadSchema(Type type)
        {
            var schema = new TableSchema
            {
                TABLE_NAME = type.DbName(),
                VIEW_DEFINITION = type.GetCustomAttribute<DbViewAttribute>()?.Definition,
            };
            // Columns keep the order DbColumns gives them, and that becomes the column order of
            // the CREATE TABLE.
            foreach (var column in type.DbColumns())
            {
                var (dataType, length) = SqlType(column);
                // Seed and increment fall back to 0 when the column has no identity. Create only
                // reads them when IS_IDENTITY is true.
                schema.Fields.Add(new FieldSchema
                {
                    COLUMN_NAME = column.Name,
                    DATA_TYPE = dataType,
                    CHARACTER_MAXIMUM_LENGTH = length,
                    IS_NULLABLE = column.IsNullable,
                    COLUMN_DEFAULT = column.DefaultValue,
                    IS_IDENTITY = column.Identity != null,
                    IDENTITY_SEED = column.Identity?.Seed ?? 0,
                    IDENTITY_INCREMENT = column.Identity?.Increment ?? 0,
                    REFERENCED_TABLE = column.ForeignKey?.Table,
                    REFERENCED_COLUMN = column.ForeignKey?.Column,
                });
            }
            var keys = type.DbKeys().Select(k => k.Name).ToList();
            // A view never gets a primary key, and a table without PrimaryKey properties gets
            // none. Several key properties form one composite key named PK_ plus the table name,
            // e.g. PK_Orders.
            if (schema.VIEW_DEFINITION == null && keys.Count > 0)
            {
                schema.Indexes.Add(new IndexSchema { Name = "PK_" + schema.TABLE_NAME, IsPrimaryKey = true, Columns = keys });
            }
            return schema;
        }

        /// <summary>The SQL Server type of a column, and its length where the type takes one (-1: max).</summary>
        private static (string, int?) SqlType(ColumnInfo column)
        {
            // Nullable wrappers are unwrapped so int? maps like int. Nullability itself comes from
            // DbNullable, not from the CLR type.
            var type = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
            // A string without StringLength gets -1, which Create renders as (max), so an unmarked
            // Unicode property becomes nvarchar(max). Byte arrays are always varbinary(max).
            if (type == typeof(string)) return (column.IsUnicode ? "nvarchar" : "varchar", column.Length ?? -1);
            if (type == typeof(byte[])) return ("varbinary", -1);
            if (type == typeof(int)) return ("int", null);
            if (type == typeof(long)) return ("bigint", null);
            if (type == typeof(bool)) return ("bit", null);
            if (type == typeof(DateTime)) return ("datetime", null);
            // Any other type, such as decimal or Guid, fails here. The message names the declaring
            // class, the column and the CLR type.
            throw new NotSupportedException($"{column.Property.DeclaringType?.Name}.{column.Name}: no SQL type for {type.Name}.");
        }
    }
}
