using System;

namespace PeachEntityFramework.ContextGenerator.Core.Attributes
{
    /// <summary>
    /// Base of every attribute that marks a class as a database object; Name is the object's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public abstract class DbEntityAttribute : Attribute
    {
        public string Name { get; }
        protected DbEntityAttribute(string name) => Name = name;
    }

    /// <summary>Maps a class to a table.</summary>
    public class DbTableAttribute : DbEntityAttribute
    {
        public DbTableAttribute(string name) : base(name) { }
    }

    /// <summary>Maps a class to a view whose SELECT is Definition.</summary>
    public class DbViewAttribute : DbEntityAttribute
    {
        public string Definition { get; }
        public DbViewAttribute(string name, string definition) : base(name) => Definition = definition;
    }

    /// <summary>Maps a property to a column; DefaultValue is the column default as SQL text.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbColumnAttribute : Attribute
    {
        public string Name { get; }
        public string? DefaultValue { get; }
        public DbColumnAttribute(string name) => Name = name;
        public DbColumnAttribute(string name, string defaultValue) : this(name) => DefaultValue = defaultValue;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    /// <summary>An identity column; an empty seed or increment means 1.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IdentityAttribute : Attribute
    {
        public int Seed { get; } = 1;
        public int Increment { get; } = 1;
        public IdentityAttribute() { }
        public IdentityAttribute(string seed, string increment)
        {
            if (int.TryParse(seed, out var s)) Seed = s;
            if (int.TryParse(increment, out var i)) Increment = i;
        }
    }

    /// <summary>A string column stored as nvarchar rather than varchar.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class UnicodeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class StringLengthAttribute : Attribute
    {
        public int Length { get; }
        public StringLengthAttribute(int length) => Length = length;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public string Table { get; }
        public string Column { get; }
        public ForeignKeyAttribute(string table, string column)
        {
            Table = table;
            Column = column;
        }
    }

    /// <summary>A column that accepts NULL; every other column is required.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DbNullableAttribute : Attribute { }
}
