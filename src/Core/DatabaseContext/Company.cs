/*
 * Maps one row of the Company table: a name and contact details, each limited to a fixed length.
 * The attributes give the column mapping and the database-assigned key. The copy constructor
 * clones every column, and the static events are shared by all Company instances.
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

    #region Company
    /// <summary>Represents a row in [Company].</summary>
    [Serializable]
    [DbTable("Company")]
    public class Company
    {
        /// <summary>
        /// The top of the data: every province, site, user type and user belongs to one company.
        /// </summary>
        public static event EventHandler<IEnumerable<Company>> Inserted;
        public static event EventHandler<IEnumerable<Company>> Updated;
 
        /// <summary>
        /// Other tables, such as AuditTrails, point at this identity key through their CompanyID
        /// foreign keys.
        /// </summary>
        [DbColumn("ID"), PrimaryKey, Identity("", "")]
        public Int32 ID { get; set; }
        [DbColumn("Name"),Unicode, StringLength(256)]
        public String Name { get; set; }
        [DbColumn("EmailAddress"),Unicode, StringLength(256)]
        public String EmailAddress { get; set; }
        /// <summary>
        /// The contact number is capped at 50 characters, shorter than the 256 allowed for the
        /// other text columns.
        /// </summary>
        [DbColumn("ContactNumber"),Unicode, StringLength(50)]
        public String ContactNumber { get; set; }
        [DbColumn("ContactPerson"),Unicode, StringLength(256)]
        public String ContactPerson { get; set; }
        public Company() {}
        /// <summary>
        /// Copies every column, including ID, so the copy still stands for the same company row.
        /// </summary>
        public Company(Company other)
        {
            this.ID = other.ID;
            this.Name = other.Name;
            this.EmailAddress = other.EmailAddress;
            this.ContactNumber = other.ContactNumber;
            this.ContactPerson = other.ContactPerson;
        }
    }
    #endregion Company
}
