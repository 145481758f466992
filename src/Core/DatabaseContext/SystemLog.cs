/*
 * Maps one row of the SystemLogs table: a log entry with a level id, a required short message, and
 * optional detail, request and user fields. Columns marked DbNullable pair with nullable C# types,
 * so FullMessage, IpAddress, UserId, PageUrl and ReferrerUrl may be absent, while ShortMessage,
 * LogLevelId and CreatedDate may not.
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

    #region SystemLog
    /// <summary>Represents a row in [SystemLogs].</summary>
    [Serializable]
    [DbTable("SystemLogs")]
    public class SystemLog
    {
        public static event EventHandler<IEnumerable<SystemLog>> Inserted;
        public static event EventHandler<IEnumerable<SystemLog>> Updated;
 
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        [DbColumn("LogLevelId")]
        public Int32 LogLevelId { get; set; }
        [DbColumn("ShortMessage"),Unicode]
        public String ShortMessage { get; set; }
        [DbColumn("FullMessage"),Unicode, DbNullable]
        public String? FullMessage { get; set; }
        [DbColumn("IpAddress"),Unicode, DbNullable, StringLength(200)]
        public String? IpAddress { get; set; }
        /// <summary>
        /// UserId is nullable while still referencing Users.ID, so an entry can exist with no user
        /// attached.
        /// </summary>
        [DbColumn("UserId"), ForeignKey("Users", "ID"), DbNullable]
        public Int32? UserId { get; set; }
        [DbColumn("PageUrl"),Unicode, DbNullable]
        public String? PageUrl { get; set; }
        [DbColumn("ReferrerUrl"),Unicode, DbNullable]
        public String? ReferrerUrl { get; set; }
        /// <summary>
        /// No default is given here, unlike CreatedAt in UserPushSubscription, so an unset
        /// CreatedDate stays at DateTime.MinValue.
        /// </summary>
        [DbColumn("CreatedDate")]
        public DateTime CreatedDate { get; set; }
        public SystemLog() {}
        /// <summary>
        /// Copies all nine columns including ID; nullable fields copy through as null.
        /// </summary>
        public SystemLog(SystemLog other)
        {
            this.ID = other.ID;
            this.LogLevelId = other.LogLevelId;
            this.ShortMessage = other.ShortMessage;
            this.FullMessage = other.FullMessage;
            this.IpAddress = other.IpAddress;
            this.UserId = other.UserId;
            this.PageUrl = other.PageUrl;
            this.ReferrerUrl = other.ReferrerUrl;
            this.CreatedDate = other.CreatedDate;
        }
    }
    #endregion SystemLog
}
