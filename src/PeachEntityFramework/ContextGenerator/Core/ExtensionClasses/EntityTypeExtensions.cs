/*
 * Reads the mapping attributes off entity classes into ColumnInfo records, cached per type. Also
 * converts values read from the database back to property types. SchemaGenerator and SqlQueries
 * both build on DbName, DbColumns and DbKeys. The column list and its order are therefore shared
 * by schema creation and by every generated statement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using PeachEntityFramework.ContextGenerator.Core.Attributes;

namespace PeachEntityFramework.ContextGenerator.Core.ExtensionClasses
{
    /// <summary>What the attributes say of one mapped property.</summary>
    public class ColumnInfo
    {
        public PropertyInfo Property { get; set; } = null!;
        public string Name { get; set; } = null!;
        public bool IsKey { get; set; }
        /// <summary>
        /// Null when the property has no Identity attribute; the attribute's presence alone marks
        /// an identity column.
        /// </summary>
        public IdentityAttribute? Identity { get; set; }
        public bool IsNullable { get; set; }
        public string? DefaultValue { get; set; }
        public int? Length { get; set; }
        public bool IsUnicode { get; set; }
        public ForeignKeyAttribute? ForeignKey { get; set; }
    }

    public static class EntityTypeExtensions
    {
        /// <summary>
        /// Filled once per type and never cleared. ConcurrentDictionary lets threads share it,
        /// though GetOrAdd may run the factory more than once for the same type.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, IReadOnlyList<ColumnInfo>> Cache = new();

        /// <summary>
        /// Falls back to the class name when DbEntity is absent or its Name is null.
        /// </summary>
        public static string DbName(this Type type) => type.GetCustomAttribute<DbEntityAttribute>()?.Name ?? type.Name;

        /// <summary>
        /// Only properties carrying DbColumn are mapped, in the order GetProperties returns them.
        /// The column name always comes from the attribute, never from the property name.
        /// </summary>
        public static IReadOnlyList<ColumnInfo> DbColumns(this Type type) => Cache.GetOrAdd(type, t => t.GetProperties()
            .Where(p => p.GetCustomAttribute<DbColumnAttribute>() != null)
            .Select(p => new ColumnInfo
            {
                Property = p,
                Name = p.GetCustomAttribute<DbColumnAttribute>()!.Name,
                DefaultValue = p.GetCustomAttribute<DbColumnAttribute>()!.DefaultValue,
                IsKey = p.GetCustomAttribute<PrimaryKeyAttribute>() != null,
                Identity = p.GetCustomAttribute<IdentityAttribute>(),
                IsNullable = p.GetCustomAttribute<DbNullableAttribute>() != null,
                Length = p.GetCustomAttribute<StringLengthAttribute>()?.Length,
                IsUnicode = p.GetCustomAttribute<UnicodeAttribute>() != null,
                ForeignKey = p.GetCustomAttribute<ForeignKeyAttribute>(),
            }).ToList());

        public static IEnumerable<ColumnInfo> DbKeys(this Type type) => type.DbColumns().Where(c => c.IsKey);

        /// <summary>Converts a value read from the database to the property's type.</summary>
        public static object? FromDb(this ColumnInfo column, object? value)
        {
            // Both null and DBNull come back as null, even for a non-nullable property type.
            if (value == null || value is DBNull) return null;
            var target = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
            // A value already of the target type is returned unchanged.
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(DateTime) && value is string text) return DateTime.Parse(text, CultureInfo.InvariantCulture);
            // The string "1" is true, and any other string goes to bool.Parse. So "false" gives
            // false, while "0" throws FormatException.
            if (target == typeof(bool) && value is string flag) return flag == "1" || bool.Parse(flag);
            // Everything else, such as a long read into an int property, goes through
            // Convert.ChangeType with invariant culture. It throws if the value cannot be
            // converted or does not fit.
            return Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }
    }
}
