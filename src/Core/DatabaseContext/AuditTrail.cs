/*
 * Maps one row of the AuditTrails table: what happened, on which page, and for which user and
 * company when these are known. The attributes give the table, column names, keys, lengths and
 * defaults. The copy constructor gives an independent copy of every column, and the static events
 * are declared once for all rows of this type.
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

    #region AuditTrail
    /// <summary>Represents a row in [AuditTrails].</summary>
    [Serializable]
    [DbTable("AuditTrails")]
    public class AuditTrail
    {
        /// <summary>
        /// One audited action: the page it came from and what was done, with the user and company where known.
        /// </summary>
        public static event EventHandler<IEnumerable<AuditTrail>> Inserted;
        /// <summary>
        /// Static, so one handler list is shared by every AuditTrail.
        /// </summary>
        public static event EventHandler<IEnumerable<AuditTrail>> Updated;
 
        /// <summary>
        /// The 64-bit identity key is assigned by the database on insert.
        /// </summary>
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int64 ID { get; set; }
        /// <summary>
        /// Both references are nullable, so a row can record an action taken before anyone is
        /// identified.
        /// </summary>
        [DbColumn("UserID"), ForeignKey("Users", "ID"), DbNullable]
        public Int32? UserID { get; set; }
        [DbColumn("CompanyID"), ForeignKey("Company", "ID"), DbNullable]
        public Int32? CompanyID { get; set; }
        [DbColumn("Page"),Unicode, StringLength(256)]
        public String Page { get; set; }
        [DbColumn("Message"),Unicode]
        public String Message { get; set; }
        /// <summary>
        /// When the insert supplies no value, the database fills in its own current time.
        /// </summary>
        [DbColumn("CreatedDate","GETDATE()")]
        public DateTime CreatedDate { get; set; }
        public AuditTrail() {}
        /// <summary>
        /// Copies every mapped column, including ID, so the copy refers to the same database row.
        /// </summary>
        public AuditTrail(AuditTrail other)
        {
            this.ID = other.ID;
            this.UserID = other.UserID;
            this.CompanyID = other.CompanyID;
            this.Page = other.Page;
            this.Message = other.Message;
            this.CreatedDate = other.CreatedDate;
        }
    }
    #endregion AuditTrail
}
