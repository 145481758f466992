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
	/// Principal marker for support impersonation, read by ValidateAsync so
	/// impersonation sessions skip security-stamp revalidation while normal
	/// sessions keep the regular revalidation.
	/// </summary>
	public const string ImpersonationClaimType = "IsImpersonating";

	public PeachSecurityStampValidator(
		IOptions<SecurityStampValidatorOptions> options,
		SignInManager<ApplicationUser> signInManager,
		ILoggerFactory logger) : base(options, signInManager, logger)
	{
	}

	/// <summary>
	/// Impersonation sessions are support tooling — skip revalidation so a
	/// stamp rotation cannot end a live assisted session.
	/// </summary>
	public override Task ValidateAsync(CookieValidatePrincipalContext context)
	{
		if (IsImpersonating(context.Principal))
			return Task.CompletedTask;

		return base.ValidateAsync(context);
	}

	protected override Task SecurityStampVerified(ApplicationUser user, CookieValidatePrincipalContext context)
	{
		CarrySessionChoices(context.Principal, user);
		return base.SecurityStampVerified(user, context);
	}

	public static void CarrySessionChoices(ClaimsPrincipal? principal, ApplicationUser user)
	{
		var currentSiteId = principal?.CurrentSiteId();
		if (currentSiteId is > 0)
			user.CurrentSiteID = currentSiteId.Value;

		user.SiteFilterEnabled = principal == null
			|| principal.SiteFilterEnabled();
	}

	public static bool IsImpersonating(ClaimsPrincipal? principal)
		=> string.Equals(
			principal?.FindFirst(ImpersonationClaimType)?.Value,
			"true",
			StringComparison.OrdinalIgnoreCase);
}
