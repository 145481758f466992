/*
 * Maps one row of the Users table to a class whose attributes give each property's column, key,
 * length, nullability and foreign key. The copy constructor duplicates every column, ID included,
 * so a copy stands for the same row. CustomUserStore moves values between this row and
 * ApplicationUser in both directions.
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

    #region User
    /// <summary>Represents a row in [Users].</summary>
    [Serializable]
    [DbTable("Users")]
    public class User
    {
        /// <summary>
        /// A person who signs in. NormalizedName is the upper-cased UserName that sign-in looks up.
        /// </summary>
        public static event EventHandler<IEnumerable<User>> Inserted;
        /// <summary>
        /// Both events are static, so a handler receives notifications for every User rather than
        /// for one instance.
        /// </summary>
        public static event EventHandler<IEnumerable<User>> Updated;
 
        /// <summary>
        /// ID is the primary key and identity column, so the database assigns it on insert;
        /// CustomUserStore reads it back after Add.
        /// </summary>
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        [DbColumn("UserName"),Unicode, StringLength(256)]
        public String UserName { get; set; }
        /// <summary>
        /// Nullable, so a row written without a normalized name cannot be found by FindByNameAsync.
        /// </summary>
        [DbColumn("NormalizedName"),Unicode, StringLength(256), DbNullable]
        public String? NormalizedName { get; set; }
        [DbColumn("EmailAddress"),Unicode, StringLength(256), DbNullable]
        public String? EmailAddress { get; set; }
        [DbColumn("EmailConfirmed","0")]
        public Boolean EmailConfirmed { get; set; }
        /// <summary>
        /// PasswordHash is nullable; CustomUserStore.HasPasswordAsync treats null as no password.
        /// </summary>
        [DbColumn("PasswordHash"),Unicode, DbNullable]
        public String? PasswordHash { get; set; }
        [DbColumn("SecurityStamp"),Unicode, DbNullable]
        public String? SecurityStamp { get; set; }
        [DbColumn("PhoneNumber"),Unicode, StringLength(50), DbNullable]
        public String? PhoneNumber { get; set; }
        [DbColumn("TwoFactorEnabled","0")]
        public Boolean TwoFactorEnabled { get; set; }
        [DbColumn("UserTypeID"), ForeignKey("UserTypes", "ID")]
        public Int32 UserTypeID { get; set; }
        /// <summary>
        /// CompanyID may be null, unlike UserTypeID and DefaultSiteID; CustomUserStore maps null to
        /// 0 on ApplicationUser.
        /// </summary>
        [DbColumn("CompanyID"), ForeignKey("Company", "ID"), DbNullable]
        public Int32? CompanyID { get; set; }
        /// <summary>
        /// DefaultSiteID is required and becomes ApplicationUser.CurrentSiteID when mapped.
        /// </summary>
        [DbColumn("DefaultSiteID"), ForeignKey("Sites", "ID")]
        public Int32 DefaultSiteID { get; set; }
        [DbColumn("PreferredMethodOfContact"),Unicode, StringLength(50), DbNullable]
        public String? PreferredMethodOfContact { get; set; }
        [DbColumn("Language"), StringLength(20), DbNullable]
        public String? Language { get; set; }
        [DbColumn("LastLoginDate"), DbNullable]
        public DateTime? LastLoginDate { get; set; }
        public User() {}
        /// <summary>
        /// Copies all fifteen columns field by field; the string fields share the same string
        /// instances, which are immutable.
        /// </summary>
        public User(User other)
        {
            this.ID = other.ID;
            this.UserName = other.UserName;
            this.NormalizedName = other.NormalizedName;
            this.EmailAddress = other.EmailAddress;
            this.EmailConfirmed = other.EmailConfirmed;
            this.PasswordHash = other.PasswordHash;
            this.SecurityStamp = other.SecurityStamp;
            this.PhoneNumber = other.PhoneNumber;
            this.TwoFactorEnabled = other.TwoFactorEnabled;
            this.UserTypeID = other.UserTypeID;
            this.CompanyID = other.CompanyID;
            this.DefaultSiteID = other.DefaultSiteID;
            this.PreferredMethodOfContact = other.PreferredMethodOfContact;
            this.Language = other.Language;
            this.LastLoginDate = other.LastLoginDate;
        }
    }
    #endregion User
}
