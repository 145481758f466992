/*
 * Carries a passkey sign-in credential as required JSON, plus an optional ReturnUrl.
 */
using System.ComponentModel.DataAnnotations;

namespace Peach.Core.Models.Auth;

public class PasskeyLoginRequest
{
    [Required]
    public string CredentialJson { get; set; } = null!;

    public string? ReturnUrl { get; set; }
}
