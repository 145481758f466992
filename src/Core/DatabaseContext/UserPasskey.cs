/*
 * Maps one row of the UserPasskey table onto a class whose attributes declare each column's name,
 * key, foreign key to Users, length, nullability and database default. A copy constructor
 * duplicates a row, and two static events carry batches of rows.
 */
using PeachEntityFramework.ContextGenerator.Core.Attributes;

namespace Peach.Core.DatabaseContext;

[Serializable]
[DbTable("UserPasskey")]
public class UserPasskey
{
    #region Table Column Properties
    [DbColumn("ID"), PrimaryKey, Identity]
    public int ID { get; set; }

    [DbColumn("UserID"), ForeignKey("Users", "ID")]
    public int UserID { get; set; }

    [DbColumn("CredentialId"), StringLength(400)]
    public string? CredentialId { get; set; }

    [DbColumn("PublicKey")]
    public byte[] PublicKey { get; set; }

    [DbColumn("Name"), StringLength(200), Unicode, DbNullable] 
    public string? Name { get; set; }

    /// <summary>
    /// The second DbColumn argument is the column default; GETUTCDATE() lets the database stamp the
    /// UTC creation time.
    /// </summary>
    [DbColumn("CreatedAt", "GETUTCDATE()")]
    public DateTime CreatedAt { get; set; }

    [DbColumn("LastUsedAt"), DbNullable]
    public DateTime? LastUsedAt { get; set; }

    [DbColumn("SignCount", "0")]
    public long SignCount { get; set; }

    [DbColumn("Transports"), StringLength(200), DbNullable]
    public string? Transports { get; set; }

    [DbColumn("IsUserVerified", "0")]
    public bool IsUserVerified { get; set; }

    [DbColumn("IsBackupEligible", "0")]
    public bool IsBackupEligible { get; set; }

    [DbColumn("IsBackedUp", "0")]
    public bool IsBackedUp { get; set; }

    [DbColumn("AttestationObject"), DbNullable]
    public byte[]? AttestationObject { get; set; }

    [DbColumn("ClientDataJson"), DbNullable]
    public byte[]? ClientDataJson { get; set; }
    #endregion

    public UserPasskey()
    {

    }

    /// <summary>
    /// Shallow copy: PublicKey, AttestationObject and ClientDataJson are arrays assigned by
    /// reference, so changing their bytes through either object changes both.
    /// </summary>
    public UserPasskey(UserPasskey other)
    {
        ID = other.ID;
        UserID = other.UserID;
        CredentialId = other.CredentialId;
        PublicKey = other.PublicKey;
        Name = other.Name;
        CreatedAt = other.CreatedAt;
        LastUsedAt = other.LastUsedAt;
        SignCount = other.SignCount;
        Transports = other.Transports;
        IsUserVerified = other.IsUserVerified;
        IsBackupEligible = other.IsBackupEligible;
        IsBackedUp = other.IsBackedUp;
        AttestationObject = other.AttestationObject;
        ClientDataJson = other.ClientDataJson;
    }

    /// <summary>
    /// Static, so one subscription covers every UserPasskey instance; handlers receive the affected
    /// rows as one sequence.
    /// </summary>
    public static event EventHandler<IEnumerable<UserPasskey>>? Inserted;
    public static event EventHandler<IEnumerable<UserPasskey>>? Updated;
}
