/*
 * Carries a new passkey's required credential JSON and an optional Name; validation rejects a Name
 * over 200 characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Peach.Core.Models.Auth;

public class PasskeyRegisterRequest
{
    [Required]
    public string CredentialJson { get; set; } = null!;

    [StringLength(200)]
    public string? Name { get; set; }
}
