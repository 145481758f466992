/*
 * Decides whether a user must still enrol a strong credential. One is required when their user
 * type has Force2FA set, and satisfied by two-factor sign-in or at least one passkey.
 */
using System.Linq;
using System.Security.Claims;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Auth;

/// <summary>
/// Role-scoped 2FA enforcement policy. The user type's Force2FA flag
/// decides whether a strong credential — two-factor sign-in or passkey —
/// is required. The StrongCredentialMiddleware confines enforced users
/// until they hold one.
/// </summary>
public static class StrongCredentialPolicy
{
	public const string MustEnrolClaimType = "MustEnrolStrongCredential";

	public static bool IsRequired(IPeachCoreDBContext context, int userTypeId)
	{
		// Non-positive ids, and user types that are not found, count as not required.
		if (userTypeId <= 0)
			return false;

		var type = context.UserTypes.Get(userTypeId);
		return type is { Force2FA: true };
	}

	public static bool IsSatisfied(IPeachCoreDBContext context, int userId)
	{
		if (userId <= 0)
			return false;

		var user = context.Users.Get(userId);
		if (user is { TwoFactorEnabled: true })
			return true;

		// This is reached only when two-factor sign-in is off or the user is not found; any
		// passkey row for the id satisfies.
		return context.UserPasskeys.Where(x => x.UserID == userId).ToList().Count > 0;
	}

	public static bool MustEnrol(bool required, bool hasAuthenticator, bool hasPasskey)
		=> required && !hasAuthenticator && !hasPasskey;

	public static bool MustEnrol(IPeachCoreDBContext context, int userId, int userTypeId)
		=> IsRequired(context, userTypeId) && !IsSatisfied(context, userId);

	/// <summary>
	/// Only the claim's presence counts; its value is never read.
	/// </summary>
	public static bool MustEnrol(ClaimsPrincipal? principal)
		=> principal?.FindFirst(MustEnrolClaimType) != null;
}
