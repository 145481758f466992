/*
 * Turns site-id claim text into sorted, de-duplicated lists and back, and works out which sites a
 * user may reach from their active site links. Parse and Format share a comma-separated,
 * invariant-culture form, so Format's output parses back to the same list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Auth;

/// <summary>
/// Site access-scope resolution. A site is reachable when the user has an
/// active link to it, and the current site always stays accessible. When a
/// company is resolved, the list narrows to that company so linked sites
/// from another company never appear.
/// </summary>
public static class SiteScope
{
	public const string CurrentSiteClaimType = "CurrentSiteId";
	public const string FilterClaimType = "SiteFilterEnabled";
	public const string AccessibleSitesClaimType = "AccessibleSiteIds";

	public static IReadOnlyList<int> Parse(string? claimValue)
	{
		if (string.IsNullOrWhiteSpace(claimValue))
			return Array.Empty<int>();

		var ids = new SortedSet<int>();
		// For "3, 1,x,-2,3" the tokens are trimmed, "x" and -2 are dropped and the duplicate 3
		// collapses, giving [1, 3].
		foreach (var token in claimValue.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
		{
			if (int.TryParse(token, System.Globalization.NumberStyles.Integer,
				System.Globalization.CultureInfo.InvariantCulture, out var id)
				&& id > 0)
			{
				ids.Add(id);
			}
		}

		return ids.ToArray();
	}

	public static string Format(IEnumerable<int> siteIds)
		=> string.Join(",", new SortedSet<int>(siteIds.Where(id => id > 0))
			.Select(id => id.ToString(System.Globalization.CultureInfo.InvariantCulture)));

	public static List<int> ResolveAccessibleSiteIds(IPeachCoreDBContext context, int userId, int? companyId, int currentSiteId)
	{
		var linked = context.UserSiteLinks
			.Where(x => x.UserID == userId && x.Active == true)
			.Select(x => x.SiteID)
			.ToList();

		// The Sites lookup runs only when a company is given and links exist; with no company the
		// links pass through unnarrowed.
		var inScope = companyId.HasValue && linked.Count > 0
			? context.Sites
				.Where(x => linked.Contains(x.ID) && x.CompanyID == companyId.Value)
				.Select(x => x.ID)
				.ToList()
			: linked;

		var resolved = new SortedSet<int>(inScope.Where(id => id > 0));
		// The current site is added after company narrowing, so it stays even in another company:
		// links {4, 7}, with 7 elsewhere and current 9, give [4, 9].
		if (currentSiteId > 0)
			resolved.Add(currentSiteId);

		return resolved.ToList();
	}
}
