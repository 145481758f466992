/*
 * Maps one row of the Sites table, whose name differs from the class name, and links each site
 * both to a Region and to a Company through two separate foreign keys. The copy constructor clones
 * every column, key included.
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

    #region Site
    /// <summary>Represents a row in [Site].</summary>
    [Serializable]
    [DbTable("Sites")]
    public class Site
    {
        public static event EventHandler<IEnumerable<Site>> Inserted;
        public static event EventHandler<IEnumerable<Site>> Updated;
 
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        /// <summary>
        /// RegionID and CompanyID are stored independently; the region's own company is reached
        /// only through Region and Province, not through this column.
        /// </summary>
        [DbColumn("RegionID"), ForeignKey("Region", "ID")]
        public Int32 RegionID { get; set; }
        [DbColumn("CompanyID"), ForeignKey("Company", "ID")]
        public Int32 CompanyID { get; set; }
        [DbColumn("Name"), StringLength(100)]
        public String Name { get; set; }
        [DbColumn("Location"), StringLength(512)]
        public String Location { get; set; }
        /// <summary>
        /// Long and Lat hold text of up to 20 characters, not numbers, so any numeric use needs
        /// parsing by the caller.
        /// </summary>
        [DbColumn("Long"), StringLength(20)]
        public String Long { get; set; }
        [DbColumn("Lat"), StringLength(20)]
        public String Lat { get; set; }
        public Site() {}
        public Site(Site other)
        {
            this.ID = other.ID;
            this.RegionID = other.RegionID;
            this.CompanyID = other.CompanyID;
            this.Name = other.Name;
            this.Location = other.Location;
            this.Long = other.Long;
            this.Lat = other.Lat;
        }
    }
    #endregion Site
}
