/*
 * Maps one row of the Province table, keyed by the identity column ID and tied through CompanyID
 * to the ID column of Company; Region rows in turn point here through ProvinceID.
 */
namespace Peach.Core.DatabaseContext
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using PeachEntityFramework.ContextGenerator.Core.Structure.Queries;
    using Microsoft.Extensions.Configuration;
    using PeachEntityFramework.ContextGenerator.Core.Attributes;
    using PeachEntityFramework.ContextGenerator.Core.Structure;
    using PeachEntityFramework.ContextGenerator.Core.ExtensionClasses;

    #region Province
    /// <summary>Represents a row in [Province].</summary>
    [Serializable]
    [DbTable("Province")]
    public class Province
    {
        public static event EventHandler<IEnumerable<Province>> Inserted;
        public static event EventHandler<IEnumerable<Province>> Updated;
 
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        [DbColumn("Name"), StringLength(256)]
        public String Name { get; set; }
        /// <summary>
        /// CompanyID is a non-nullable Int32, so a province always carries a company value, which
        /// is 0 when never set.
        /// </summary>
        [DbColumn("CompanyID"), ForeignKey("Company", "ID")]
        public Int32 CompanyID { get; set; }
        public Province() {}
        /// <summary>
        /// Copies all three values, so the copy keeps the source's ID.
        /// </summary>
        public Province(Province other)
        {
            this.ID = other.ID;
            this.Name = other.Name;
            this.CompanyID = other.CompanyID;
        }
    }
    #endregion Province
}
