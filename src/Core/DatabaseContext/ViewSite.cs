/*
 * Maps the read-only ViewSites view, which joins each site to its region and province, to a class
 * with one property per selected column. The joins are inner joins, so a site whose region row or
 * province row is missing does not appear. The copy constructor duplicates all seven columns.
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

    #region ViewSite
    /// <summary>Represents a row in [ViewSites].</summary>
    [Serializable]
    [DbView("ViewSites", "SELECT s.[ID], s.[Name], s.[CompanyID], s.[RegionID], r.[Name] AS [RegionName], r.[ProvinceID], p.[Name] AS [ProvinceName] FROM [dbo].[Sites] s JOIN [dbo].[Region] r ON r.[ID] = s.[RegionID] JOIN [dbo].[Province] p ON p.[ID] = r.[ProvinceID]")]
    public class ViewSite
    {
        /// <summary>
        /// Each site with the names of its region and province.
        /// </summary>
        public static event EventHandler<IEnumerable<ViewSite>> Inserted;
        /// <summary>
        /// Static, so handlers hear about every ViewSite rather than about one instance.
        /// </summary>
        public static event EventHandler<IEnumerable<ViewSite>> Updated;
 
        /// <summary>
        /// Unlike User.ID, this has no PrimaryKey attribute; it is the site's ID passed through the
        /// join.
        /// </summary>
        [DbColumn("ID")]
        public Int32 ID { get; set; }
        [DbColumn("Name")]
        public String Name { get; set; }
        [DbColumn("CompanyID")]
        public Int32 CompanyID { get; set; }
        [DbColumn("RegionID")]
        public Int32 RegionID { get; set; }
        /// <summary>
        /// RegionName and ProvinceName are the aliased Name columns of the joined tables.
        /// </summary>
        [DbColumn("RegionName")]
        public String RegionName { get; set; }
        [DbColumn("ProvinceID")]
        public Int32 ProvinceID { get; set; }
        [DbColumn("ProvinceName")]
        public String ProvinceName { get; set; }
        public ViewSite() {}
        public ViewSite(ViewSite other)
        {
            this.ID = other.ID;
            this.Name = other.Name;
            this.CompanyID = other.CompanyID;
            this.RegionID = other.RegionID;
            this.RegionName = other.RegionName;
            this.ProvinceID = other.ProvinceID;
            this.ProvinceName = other.ProvinceName;
        }
    }
    #endregion ViewSite
}
