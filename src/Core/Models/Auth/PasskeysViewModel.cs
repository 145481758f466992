/*
 * Supplies a passkey list for display together with the user's two-factor state.
 */
namespace Peach.Core.Models.Auth;

public class PasskeyListItem
{
    public string    CredentialId { get; set; } = null!;
    public string?   Name         { get; set; }
    public DateTime  CreatedAt    { get; set; }
    /// <summary>
    /// Nullable, unlike CreatedAt.
    /// </summary>
    public DateTime? LastUsedAt   { get; set; }
    public bool      IsBackedUp   { get; set; }
}

public class PasskeysViewModel
{
    public List<PasskeyListItem> Passkeys        { get; set; } = new();
    public bool                  TwoFactorEnabled { get; set; }
}
