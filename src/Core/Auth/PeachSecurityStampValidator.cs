/*
 * Copies the site choice and site-filter flag from the outgoing cookie principal onto the user
 * during security-stamp revalidation. The base validator calls SecurityStampVerified only after
 * the stamp checks out, and then rebuilds the principal from that user. IsImpersonating is a
 * separate read of the impersonation claim.
 */
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Peach.Core.Models.Auth;

namespace Peach.Core.Auth;

/// <summary>
/// Keeps the current-site choice carried into a fresh principal whenever
/// the security stamp is revalidated. The base validator rebuilds the whole
/// principal from the user, which would otherwise drop a mid-session
/// switcher or impersonation choice.
/// </summary>
public class PeachSecurityStampValidator : SecurityStampValidator<ApplicationUser>
{
	/// <summary>
	/// Principal marker for support impersonation. Impersonation sessions are
	/// revalidated like any other, so a stamp rotation on the target account
	/// ends them.
	/// </summary>
	public const string ImpersonationClaimType = "IsImpersonating";

	public PeachSecurityStampValidator(
		IOptions<SecurityStampValidatorOptions> options,
		SignInManager<ApplicationUser> signInManager,
		ILoggerFactory logger) : base(options, signInManager, logger)
	{
	}

	public override Task ValidateAsync(CookieValidatePrincipalContext context)
	{
		return base.ValidateAsync(context);
	}

	protected override Task SecurityStampVerified(ApplicationUser user, CookieValidatePrincipalContext context)
	{
		// This must come before the base call, because the base builds the new principal from user
		// and would not see values set afterwards.
		CarrySessionChoices(context.Principal, user);
		return base.SecurityStampVerified(user, context);
	}

	public static void CarrySessionChoices(ClaimsPrincipal? principal, ApplicationUser user)
	{
		var currentSiteId = principal?.CurrentSiteId();
		// Only a positive site id overwrites the user's value; a missing claim or 0 leaves
		// CurrentSiteID untouched.
		if (currentSiteId is > 0)
			user.CurrentSiteID = currentSiteId.Value;

		// With no principal the filter defaults to on; otherwise the principal's setting wins,
		// even when it is off.
		user.SiteFilterEnabled = principal == null
			|| principal.SiteFilterEnabled();
	}

	/// <summary>
	/// Matches the claim value "true" in any letter case; a null principal, a missing claim or any
	/// other value gives false.
	/// </summary>
	public static bool IsImpersonating(ClaimsPrincipal? principal)
		=> string.Equals(
			principal?.FindFirst(ImpersonationClaimType)?.Value,
			"true",
			StringComparison.OrdinalIgnoreCase);
}
