/*
 * Maps one row of the UserSiteLinks table, a join between Users and Sites keyed by the UserID and
 * SiteID pair, with three optional columns for the link's state and rights.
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

    #region UserSiteLink
    /// <summary>Represents a row in [UserSiteLinks].</summary>
    [Serializable]
    [DbTable("UserSiteLinks")]
    public class UserSiteLink
    {
        public static event EventHandler<IEnumerable<UserSiteLink>> Inserted;
        public static event EventHandler<IEnumerable<UserSiteLink>> Updated;
 
        [DbColumn("UserID"), PrimaryKey, ForeignKey("Users", "ID")]
        public Int32 UserID { get; set; }
        [DbColumn("SiteID"), PrimaryKey, ForeignKey("Sites", "ID")]
        public Int32 SiteID { get; set; }
        /// <summary>
        /// Active and PermissionEnabled are Boolean?, so each has three states: true, false, and
        /// null when the column holds no value; callers must decide what null means.
        /// </summary>
        [DbColumn("Active"), DbNullable]
        public Boolean? Active { get; set; }
        /// <summary>
        /// AccessRights is free text with no length limit in its attributes.
        /// </summary>
        [DbColumn("AccessRights"), DbNullable]
        public String? AccessRights { get; set; }
        [DbColumn("PermissionEnabled"), DbNullable]
        public Boolean? PermissionEnabled { get; set; }
        public UserSiteLink() {}
        /// <summary>
        /// Copies the key pair and the optional values, nulls included.
        /// </summary>
        public UserSiteLink(UserSiteLink other)
        {
            this.UserID = other.UserID;
            this.SiteID = other.SiteID;
            this.Active = other.Active;
            this.AccessRights = other.AccessRights;
            this.PermissionEnabled = other.PermissionEnabled;
        }
    }
    #endregion UserSiteLink
}
