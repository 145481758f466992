/*
 * Holds one row of the OidcProviderConfig table as a mutable object whose properties map
 * one-to-one onto columns through DbColumn attributes, with Id as the identity primary key. The
 * static Inserted and Updated events are shared by every instance, so a subscriber hears about
 * batches of rows of this type rather than about one object. The copy constructor duplicates all
 * nine properties, including Id and ClientSecret.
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

    #region OidcProviderConfig
    /// <summary>Represents a row in [OidcProviderConfig].</summary>
    [Serializable]
    [DbTable("OidcProviderConfig")]
    public class OidcProviderConfig
    {
        /// <summary>
        /// Handlers are attached to the type, not to a row, and receive the affected rows as one
        /// sequence.
        /// </summary>
        public static event EventHandler<IEnumerable<OidcProviderConfig>> Inserted;
        public static event EventHandler<IEnumerable<OidcProviderConfig>> Updated;
 
        [DbColumn("Id"), PrimaryKey, Identity("", "")]
        public Int32 Id { get; set; }
        [DbColumn("SchemeName"),Unicode, StringLength(100)]
        public String SchemeName { get; set; }
        [DbColumn("DisplayName"),Unicode, StringLength(200)]
        public String DisplayName { get; set; }
        [DbColumn("ProviderType"),Unicode, StringLength(50)]
        public String ProviderType { get; set; }
        [DbColumn("Authority"),Unicode, StringLength(500)]
        public String Authority { get; set; }
        [DbColumn("ClientId"),Unicode, StringLength(200)]
        public String ClientId { get; set; }
        [DbColumn("ClientSecret"),Unicode, StringLength(500)]
        public String ClientSecret { get; set; }
        [DbColumn("CallbackPath"),Unicode, StringLength(200)]
        public String CallbackPath { get; set; }
        [DbColumn("IsActive","1")]
        public Boolean IsActive { get; set; }
        public OidcProviderConfig() {}
        /// <summary>
        /// Copies field by field; because Id is copied too, the copy has the same key as its source
        /// and is not a new row. Passing null throws NullReferenceException at the first read.
        /// </summary>
        public OidcProviderConfig(OidcProviderConfig other)
        {
            this.Id = other.Id;
            this.SchemeName = other.SchemeName;
            this.DisplayName = other.DisplayName;
            this.ProviderType = other.ProviderType;
            this.Authority = other.Authority;
            this.ClientId = other.ClientId;
            this.ClientSecret = other.ClientSecret;
            this.CallbackPath = other.CallbackPath;
            this.IsActive = other.IsActive;
        }
    }
    #endregion OidcProviderConfig
}
