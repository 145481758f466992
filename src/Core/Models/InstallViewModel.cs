/*
 * Holds the four first-run setup fields, each one required, with the password marked for
 * password-style rendering.
 */
using System.ComponentModel.DataAnnotations;

namespace Peach.Core.Models;

/// <summary>
/// The first-run setup form. The error and display values are resource keys.
/// </summary>
public class InstallViewModel
{
    /// <summary>
    /// A missing value fails validation, with the Validation.Required key as its error message
    /// text.
    /// </summary>
    [Required(ErrorMessage = "Validation.Required")]
    [Display(Name = "Install.CompanyName")]
    public string CompanyName { get; set; } = null!;

    [Required(ErrorMessage = "Validation.Required")]
    [Display(Name = "Install.PhoneNumber")]
    public string PhoneNumber { get; set; } = null!;

    [Required(ErrorMessage = "Validation.Required")]
    [Display(Name = "Install.AdminEmail")]
    public string AdminEmail { get; set; } = null!;

    /// <summary>
    /// DataType.Password only hints at rendering; it adds no strength rule.
    /// </summary>
    [Required(ErrorMessage = "Validation.Required")]
    [DataType(DataType.Password)]
    [Display(Name = "Install.Password")]
    public string Password { get; set; } = null!;
}
