using System.ComponentModel.DataAnnotations;

namespace Peach.Core.Models.Auth;

/// <summary>
/// The sign-in form. The error and display values are resource keys.
/// </summary>
public class LoginViewModel
{
    [Required(ErrorMessage = "Validation.Required")]
    [Display(Name = "Account.Common.Email")]
    public string Email { get; set; } = null!;

    [Required(ErrorMessage = "Validation.Required")]
    [DataType(DataType.Password)]
    [Display(Name = "Account.Login.Password")]
    public string Password { get; set; } = null!;

    public string? ReturnUrl { get; set; }
}
