using Microsoft.AspNetCore.Identity;

namespace Peach.Core.Models.Auth;

/// <summary>
/// The Identity user, kept in the Users table by CustomUserStore. Id is the row's ID as text.
/// </summary>
public class ApplicationUser : IdentityUser
{
    public int UserTypeId { get; set; }
    /// <summary>The row's ID as a number.</summary>
    public int UserID { get; set; }
    public int CompanyID { get; set; }
    public int CurrentSiteID { get; set; }
    /// <summary>Kept for the session only (see PeachSecurityStampValidator); lists filter to the current site.</summary>
    public bool SiteFilterEnabled { get; set; } = true;
    public string? PreferredMethodOfContact { get; set; }
    public string? Language { get; set; }
    public DateTime? LastLoginDate { get; set; }
}
