/*
 * Maps one row of the NotificationPreferences table. A row holds one user's on or off choice for
 * three delivery channels within one category, and the category text has the same width as the
 * Notifications category column. The copy constructor clones every column, and the static events
 * are shared by all instances.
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

    #region NotificationPreference
    /// <summary>Represents a row in [NotificationPreferences].</summary>
    [Serializable]
    [DbTable("NotificationPreferences")]
    public class NotificationPreference
    {
        /// <summary>
        /// A user's choice of channels for one notification category; without a row the category's defaults apply.
        /// </summary>
        public static event EventHandler<IEnumerable<NotificationPreference>> Inserted;
        public static event EventHandler<IEnumerable<NotificationPreference>> Updated;
 
        [DbColumn("Id"), PrimaryKey, Identity("", "")]
        public Int32 Id { get; set; }
        /// <summary>
        /// The user reference is required, so each preference belongs to exactly one user.
        /// </summary>
        [DbColumn("UserId"), ForeignKey("Users", "ID")]
        public Int32 UserId { get; set; }
        /// <summary>
        /// The same 200-character non-Unicode text as Notification.Category, so one category key
        /// fits both tables.
        /// </summary>
        [DbColumn("Category"), StringLength(200)]
        public String Category { get; set; }
        /// <summary>
        /// Three independent flags, one per channel: the in-app list, browser push and
        /// installed-app push. Any mix, including all off, can be stored.
        /// </summary>
        [DbColumn("InApp")]
        public Boolean InApp { get; set; }
        [DbColumn("Browser")]
        public Boolean Browser { get; set; }
        [DbColumn("InstalledApp")]
        public Boolean InstalledApp { get; set; }
        public NotificationPreference() {}
        /// <summary>
        /// Copies every column, including Id, so the copy stands for the same preference row.
        /// </summary>
        public NotificationPreference(NotificationPreference other)
        {
            this.Id = other.Id;
            this.UserId = other.UserId;
            this.Category = other.Category;
            this.InApp = other.InApp;
            this.Browser = other.Browser;
            this.InstalledApp = other.InstalledApp;
        }
    }
    #endregion NotificationPreference
}
