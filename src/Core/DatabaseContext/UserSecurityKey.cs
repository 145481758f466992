/*
 * Maps one row of the UserSecurityKey table, holding a SecretKey string of up to 256 characters
 * for the Users row named by UserID. ID is the identity key, so nothing in the mapping limits a
 * user to a single row.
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

    #region UserSecurityKey
    /// <summary>Represents a row in [UserSecurityKey].</summary>
    [Serializable]
    [DbTable("UserSecurityKey")]
    public class UserSecurityKey
    {
        public static event EventHandler<IEnumerable<UserSecurityKey>> Inserted;
        public static event EventHandler<IEnumerable<UserSecurityKey>> Updated;
 
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        [DbColumn("UserID"), ForeignKey("Users", "ID")]
        public Int32 UserID { get; set; }
        /// <summary>
        /// The value is kept as a plain string property and travels unchanged into copies and
        /// serialized forms.
        /// </summary>
        [DbColumn("SecretKey"), StringLength(256)]
        public String SecretKey { get; set; }
        public UserSecurityKey() {}
        /// <summary>
        /// Copies ID, UserID and SecretKey as they are.
        /// </summary>
        public UserSecurityKey(UserSecurityKey other)
        {
            this.ID = other.ID;
            this.UserID = other.UserID;
            this.SecretKey = other.SecretKey;
        }
    }
    #endregion UserSecurityKey
}
