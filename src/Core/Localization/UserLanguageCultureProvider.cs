using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using System.Security.Claims;

namespace Peach.Core.Localization;

/// <summary>
/// Reads the UI language from the signed-in user's <c>Language</c> profile claim.
/// </summary>
public class UserLanguageCultureProvider : RequestCultureProvider
{
    /// <summary>
    /// Claim type read from the signed-in user's principal; its value must be a culture name.
    /// </summary>
    public const string ClaimType = "Language";

    public override Task<ProviderCultureResult?> DetermineProviderCultureResult(HttpContext httpContext)
    {
        // Takes the first matching claim; anonymous users have none, giving null so later
        // providers decide.
        var language = httpContext.User?.FindFirst(ClaimType)?.Value;
        return Task.FromResult(string.IsNullOrWhiteSpace(language) ? null : new ProviderCultureResult(language));
    }
}
