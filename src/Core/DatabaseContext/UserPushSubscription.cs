/*
 * Maps one row of the UserPushSubscriptions table, each tied to a Users row through UserId, so a
 * user can hold several subscriptions. Endpoint, P256dh and Auth are required strings without the
 * Unicode flag, while UserAgent and DeviceLabel are optional Unicode text. CreatedAt, FailureCount
 * and IsInstalledApp carry second DbColumn arguments (GETDATE(), 0 and 0) alongside their column
 * names.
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

    #region UserPushSubscription
    /// <summary>Represents a row in [UserPushSubscriptions].</summary>
    [Serializable]
    [DbTable("UserPushSubscriptions")]
    public class UserPushSubscription
    {
        public static event EventHandler<IEnumerable<UserPushSubscription>> Inserted;
        public static event EventHandler<IEnumerable<UserPushSubscription>> Updated;
 
        [DbColumn("Id"), PrimaryKey, Identity("", "")]
        public Int32 Id { get; set; }
        [DbColumn("UserId"), ForeignKey("Users", "ID")]
        public Int32 UserId { get; set; }
        [DbColumn("Endpoint"), StringLength(450)]
        public String Endpoint { get; set; }
        [DbColumn("P256dh"), StringLength(200)]
        public String P256dh { get; set; }
        [DbColumn("Auth"), StringLength(100)]
        public String Auth { get; set; }
        [DbColumn("UserAgent"),Unicode, DbNullable, StringLength(400)]
        public String? UserAgent { get; set; }
        [DbColumn("DeviceLabel"),Unicode, DbNullable, StringLength(100)]
        public String? DeviceLabel { get; set; }
        /// <summary>
        /// Being DateTime?, CreatedAt stays null on a new object until something assigns it; the
        /// GETDATE() text is attribute metadata and has no effect on the C# property itself.
        /// </summary>
        [DbColumn("CreatedAt","GETDATE()"), DbNullable]
        public DateTime? CreatedAt { get; set; }
        [DbColumn("LastUsedAt"), DbNullable]
        public DateTime? LastUsedAt { get; set; }
        /// <summary>
        /// FailureCount is a plain Int32 starting at 0 on a new object, matching its "0" argument;
        /// nothing in this class changes it.
        /// </summary>
        [DbColumn("FailureCount","0")]
        public Int32 FailureCount { get; set; }
        [DbColumn("IsInstalledApp","0")]
        public Boolean IsInstalledApp { get; set; }
        public UserPushSubscription() {}
        /// <summary>
        /// Copies all eleven columns including Id, so the copy refers to the same subscription.
        /// </summary>
        public UserPushSubscription(UserPushSubscription other)
        {
            this.Id = other.Id;
            this.UserId = other.UserId;
            this.Endpoint = other.Endpoint;
            this.P256dh = other.P256dh;
            this.Auth = other.Auth;
            this.UserAgent = other.UserAgent;
            this.DeviceLabel = other.DeviceLabel;
            this.CreatedAt = other.CreatedAt;
            this.LastUsedAt = other.LastUsedAt;
            this.FailureCount = other.FailureCount;
            this.IsInstalledApp = other.IsInstalledApp;
        }
    }
    #endregion UserPushSubscription
}
