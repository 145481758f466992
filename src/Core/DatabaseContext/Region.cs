/*
 * Maps one row of the Region table, the middle of the Province, Region and Site chain: it points
 * up to Province through ProvinceID, and Site rows point down to it through RegionID.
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

    #region Region
    /// <summary>Represents a row in [Region].</summary>
    [Serializable]
    [DbTable("Region")]
    public class Region
    {
        public static event EventHandler<IEnumerable<Region>> Inserted;
        public static event EventHandler<IEnumerable<Region>> Updated;
 
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        [DbColumn("Name"), StringLength(256)]
        public String Name { get; set; }
        /// <summary>
        /// Being a plain Int32, an unset ProvinceID is 0 rather than null.
        /// </summary>
        [DbColumn("ProvinceID"), ForeignKey("Province", "ID")]
        public Int32 ProvinceID { get; set; }
        public Region() {}
        /// <summary>
        /// Shallow copy of ID, Name and ProvinceID; the copy shares the key of its source.
        /// </summary>
        public Region(Region other)
        {
            this.ID = other.ID;
            this.Name = other.Name;
            this.ProvinceID = other.ProvinceID;
        }
    }
    #endregion Region
}
