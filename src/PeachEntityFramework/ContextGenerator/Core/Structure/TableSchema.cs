/*
 * Holds table, column and index descriptions named after INFORMATION_SCHEMA columns.
 * SchemaGenerator fills them and SqlQueries.Create reads them to write DDL.
 */
using System.Collections.Generic;

namespace PeachEntityFramework.ContextGenerator.Core.Structure
{
    /// <summary>One table or view, in the shape of INFORMATION_SCHEMA.</summary>
    public class TableSchema
    {
        /// <summary>
        /// Create qualifies both this table and any referenced table with this schema.
        /// </summary>
        public string TABLE_SCHEMA { get; set; } = "dbo";
        public string TABLE_NAME { get; set; } = null!;
        /// <summary>The SELECT of a view; null for a table.</summary>
        public string? VIEW_DEFINITION { get; set; }
        public List<FieldSchema> Fields { get; set; } = new();
        public List<IndexSchema> Indexes { get; set; } = new();
    }

    public class FieldSchema
    {
        public string COLUMN_NAME { get; set; } = null!;
        public string DATA_TYPE { get; set; } = null!;
        /// <summary>-1 stands for (max).</summary>
        public int? CHARACTER_MAXIMUM_LENGTH { get; set; }
        public bool IS_NULLABLE { get; set; }
        public string? COLUMN_DEFAULT { get; set; }
        /// <summary>
        /// When false, Create ignores IDENTITY_SEED and IDENTITY_INCREMENT.
        /// </summary>
        public bool IS_IDENTITY { get; set; }
        public int IDENTITY_SEED { get; set; }
        public int IDENTITY_INCREMENT { get; set; }
        /// <summary>
        /// Create adds a foreign key whenever this is not null, and then reads REFERENCED_COLUMN as
        /// well.
        /// </summary>
        public string? REFERENCED_TABLE { get; set; }
        public string? REFERENCED_COLUMN { get; set; }
    }

    public class IndexSchema
    {
        public string Name { get; set; } = null!;
        public bool IsPrimaryKey { get; set; }
        /// <summary>
        /// The order of this list is the column order inside the PRIMARY KEY clause.
        /// </summary>
        public List<string> Columns { get; set; } = new();
    }
}
