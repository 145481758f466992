/*
 * Maps one row of the Notifications table: a title and message under a category, for a single
 * user, with an optional icon and link and a read flag. Database defaults fill in IsRead and
 * CreatedAt when an insert leaves them out. The copy constructor clones every column, and the
 * static events are shared by all instances of the type.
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

    #region Notification
    /// <summary>Represents a row in [Notifications].</summary>
    [Serializable]
    [DbTable("Notifications")]
    public class Notification
    {
        /// <summary>
        /// One notification kept for one user, shown in the in-app list until read.
        /// </summary>
        public static event EventHandler<IEnumerable<Notification>> Inserted;
        public static event EventHandler<IEnumerable<Notification>> Updated;
 
        [DbColumn("Id"), PrimaryKey, Identity("", "")]
        public Int32 Id { get; set; }
        /// <summary>
        /// The user reference is required, unlike the nullable user on AuditTrails, so every
        /// notification belongs to exactly one user.
        /// </summary>
        [DbColumn("UserId"), ForeignKey("Users", "ID")]
        public Int32 UserId { get; set; }
        /// <summary>
        /// The category is stored as non-Unicode text up to 200 characters, while the title and
        /// message are Unicode.
        /// </summary>
        [DbColumn("Category"), StringLength(200)]
        public String Category { get; set; }
        [DbColumn("Title"),Unicode, StringLength(256)]
        public String Title { get; set; }
        [DbColumn("Message"),Unicode]
        public String Message { get; set; }
        /// <summary>
        /// Icon and target link are optional. A null link means the notification carries nowhere to
        /// go.
        /// </summary>
        [DbColumn("Icon"), StringLength(100), DbNullable]
        public String? Icon { get; set; }
        [DbColumn("TargetUrl"),Unicode, StringLength(1000), DbNullable]
        public String? TargetUrl { get; set; }
        /// <summary>
        /// New rows start unread through the column default of 0.
        /// </summary>
        [DbColumn("IsRead","0")]
        public Boolean IsRead { get; set; }
        /// <summary>
        /// The column has a database default but is nullable on the entity, so code can read a row
        /// with no time recorded.
        /// </summary>
        [DbColumn("CreatedAt","GETDATE()"), DbNullable]
        public DateTime? CreatedAt { get; set; }
        public Notification() {}
        /// <summary>
        /// Copies every column, including Id and the read flag.
        /// </summary>
        public Notification(Notification other)
        {
            this.Id = other.Id;
            this.UserId = other.UserId;
            this.Category = other.Category;
            this.Title = other.Title;
            this.Message = other.Message;
            this.Icon = other.Icon;
            this.TargetUrl = other.TargetUrl;
            this.IsRead = other.IsRead;
            this.CreatedAt = other.CreatedAt;
        }
    }
    #endregion Notification
}
