/*
 * Maps one row of the UserTypes table: a named type with an access-right string, optional
 * DefaultDashboardTemplate text, an owning company and a Force2FA flag. Copies made by the copy
 * constructor keep the same ID.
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

    #region UserType
    /// <summary>Represents a row in [UserTypes].</summary>
    [Serializable]
    [DbTable("UserTypes")]
    public class UserType
    {
        public static event EventHandler<IEnumerable<UserType>> Inserted;
        public static event EventHandler<IEnumerable<UserType>> Updated;
 
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        [DbColumn("Name"), StringLength(255)]
        public String Name { get; set; }
        /// <summary>
        /// AccessRight is a required string with no StringLength, unlike Name, which is capped at
        /// 255.
        /// </summary>
        [DbColumn("AccessRight")]
        public String AccessRight { get; set; }
        [DbColumn("DefaultDashboardTemplate"), DbNullable]
        public String? DefaultDashboardTemplate { get; set; }
        /// <summary>
        /// CompanyID carries "1" as its second DbColumn argument and references Company.ID; on a
        /// new C# object it is still 0 until assigned.
        /// </summary>
        [DbColumn("CompanyID","1"), ForeignKey("Company", "ID")]
        public Int32 CompanyID { get; set; }
        [DbColumn("Force2FA","0")]
        public Boolean Force2FA { get; set; }
        public UserType() {}
        public UserType(UserType other)
        {
            this.ID = other.ID;
            this.Name = other.Name;
            this.AccessRight = other.AccessRight;
            this.DefaultDashboardTemplate = other.DefaultDashboardTemplate;
            this.CompanyID = other.CompanyID;
            this.Force2FA = other.Force2FA;
        }
    }
    #endregion UserType
}
