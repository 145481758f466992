/*
 * Maps one row of the UserLogins table, linking an external login to a Users row. There is no
 * identity column: LoginProvider and ProviderKey both carry PrimaryKey, so the pair together
 * identifies the row.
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

    #region UserLogin
    /// <summary>Represents a row in [UserLogins].</summary>
    [Serializable]
    [DbTable("UserLogins")]
    public class UserLogin
    {
        public static event EventHandler<IEnumerable<UserLogin>> Inserted;
        public static event EventHandler<IEnumerable<UserLogin>> Updated;
 
        [DbColumn("LoginProvider"),PrimaryKey, Unicode, StringLength(128)]
        public String LoginProvider { get; set; }
        [DbColumn("ProviderKey"),PrimaryKey, Unicode, StringLength(128)]
        public String ProviderKey { get; set; }
        /// <summary>
        /// Only the display name may be null; both key parts are required.
        /// </summary>
        [DbColumn("ProviderDisplayName"),Unicode, DbNullable]
        public String? ProviderDisplayName { get; set; }
        /// <summary>
        /// Several rows with different provider and key pairs may share one UserId.
        /// </summary>
        [DbColumn("UserId"), ForeignKey("Users", "ID")]
        public Int32 UserId { get; set; }
        public UserLogin() {}
        /// <summary>
        /// Copies both key parts and the rest, so the copy identifies the same row.
        /// </summary>
        public UserLogin(UserLogin other)
        {
            this.LoginProvider = other.LoginProvider;
            this.ProviderKey = other.ProviderKey;
            this.ProviderDisplayName = other.ProviderDisplayName;
            this.UserId = other.UserId;
        }
    }
    #endregion UserLogin
}
