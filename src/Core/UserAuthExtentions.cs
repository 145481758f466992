using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

namespace Peach.Core
{
    public static class UserAuthExtentions
    {
        /// <summary>
        /// A missing claim converts to 0, not null; only a value that is not a whole number in
        /// range returns null.
        /// </summary>
        public static long? UserID(this ClaimsPrincipal user)
        {
            try
            {
                return Convert.ToInt64(user.FindFirst("UserID")?.Value);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public static string ConnectionString(this ClaimsPrincipal user)
        {
            try
            {
                return user.FindFirst("ConnectionString")?.Value;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// As with UserID, an absent claim gives 0 and an unparsable one gives null.
        /// </summary>
        public static int? UserType(this ClaimsPrincipal user)
        {
            try
            {
                return Convert.ToInt32(user.FindFirst("UserType")?.Value);
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        public static int? SiteID(this ClaimsPrincipal user)
        {
            try
            {
                return Convert.ToInt32(user.FindFirst("SiteID")?.Value);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// The site the caller is currently acting under, read from the "CurrentSiteId"
        /// claim. Distinct from SiteID.
        /// </summary>
        public static int? CurrentSiteId(this ClaimsPrincipal user)
        {
            var raw = user?.FindFirst("CurrentSiteId")?.Value;
            return int.TryParse(raw, out var id) ? id : null;
        }

        /// <summary>
        /// Whether list queries auto-filter by the current site. When false, queries
        /// see every site the caller has access to. Defaults to true
        /// so legacy cookies that lack the claim keep their old behaviour.
        /// </summary>
        public static bool SiteFilterEnabled(this ClaimsPrincipal user)
        {
            var raw = user?.FindFirst("SiteFilterEnabled")?.Value;
            // Only a claim that parses as false turns filtering off; a missing or unreadable value
            // counts as true.
            return !bool.TryParse(raw, out var enabled) || enabled;
        }

        /// <summary>
        /// The set of site IDs the caller can access. Parses the CSV claim written
        /// at sign-in. Falls back to a single-element list of the user's current site
        /// when the claim is missing so legacy auth cookies keep working
        /// without a re-login round trip.
        /// </summary>
        public static IReadOnlyList<int> AccessibleSiteIds(this ClaimsPrincipal user)
        {
            var raw = user?.FindFirst("AccessibleSiteIds")?.Value;
            if (raw != null)
            {
                var ids = Peach.Core.Auth.SiteScope.Parse(raw);
                // The current site must always be reachable — protect against a stale
                // cookie where CurrentSiteId no longer matches the parsed list.
                var current = user.CurrentSiteId();
                // Example: a parsed list of 1,4 with current site 3 returns 1,3,4.
                if (current is > 0 && !ids.Contains(current.Value))
                    return ids.Append(current.Value).OrderBy(id => id).ToArray();
                return ids;
            }

            // Legacy cookies (signed in before AccessibleSiteIds was stamped) — treat
            // the current site as the only accessible site.
            return CurrentSiteOnly(user);
        }

        /// <summary>
        /// The set of site IDs that queries should filter against. When site filter
        /// is enabled this is just the current site (the pre-cross-site behaviour);
        /// when disabled it's the full accessible set.
        /// </summary>
        public static IReadOnlyList<int> VisibleSiteIds(this ClaimsPrincipal user)
            => user.SiteFilterEnabled() ? CurrentSiteOnly(user) : user.AccessibleSiteIds();

        private static IReadOnlyList<int> CurrentSiteOnly(ClaimsPrincipal user)
        {
            var current = user.CurrentSiteId();
            // A missing, unparsable, zero or negative current site yields an empty list rather
            // than a list holding 0.
            return current is > 0 ? new[] { current.Value } : Array.Empty<int>();
        }

        public static bool AllowModifyDashboard(this ClaimsPrincipal user)
        {
            try
            {
                // A missing claim converts to false; any text other than true or false throws and
                // also yields false.
                return Convert.ToBoolean(user.FindFirst("AllowModifyDashboard")?.Value);
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// These three throw when their claim is absent, unlike the nullable readers above.
        /// </summary>
        public static string Display(this ClaimsPrincipal user)
        {
            return user.FindFirst("Display").Value;
        }

        public static int CompanyID(this ClaimsPrincipal user)
        {
            // Also throws when the value is not a whole number.
            return Convert.ToInt32(user.FindFirst("CompanyID").Value);
        }
        public static string CompanyName(this ClaimsPrincipal user)
        {
            return user.FindFirst("CompanyName").Value;
        }
    }
}
