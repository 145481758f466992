/*
 * Binds a recovery-code sign-in form; validation rejects a missing RecoveryCode, while ReturnUrl
 * may stay null.
 */
using System.ComponentModel.DataAnnotations;

namespace Peach.Core.Models.Auth;

public class LoginWithRecoveryCodeViewModel
{
    [Required(ErrorMessage = "Validation.Required")]
    [DataType(DataType.Text)]
    [Display(Name = "Account.RecoveryCode.Code")]
    public string RecoveryCode { get; set; } = null!;

    public string? ReturnUrl { get; set; }
}
