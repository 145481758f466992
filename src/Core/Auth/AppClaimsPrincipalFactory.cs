/*
 * Builds the claims identity for a signed-in user, starting from the Identity framework's base
 * claims, adding profile values as string claims, and then appending whatever each registered
 * claims provider returns. The site-scope and strong-credential claims need the user's Id to parse
 * as an integer, and both look up data through the shared database context.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using Peach.Core;
using Peach.Core.DatabaseContext;
using Peach.Core.Interfaces;
using Peach.Core.Models.Auth;
using Peach.Core.Services;
using System.Security.Claims;

namespace Peach.Core.Auth
{
    public class AppClaimsPrincipalFactory : UserClaimsPrincipalFactory<ApplicationUser, IdentityRole>
    {
        private readonly IEnumerable<IClaimsAdditionProvider> _claimProviders;
        private readonly IPeachCoreDBContext _context;

        public AppClaimsPrincipalFactory(UserManager<ApplicationUser> userManager, RoleManager<IdentityRole> roleManager, 
            IOptions<IdentityOptions> optionsAccessor, IEnumerable<IClaimsAdditionProvider> claimProviders, IPeachCoreDBContext context)
            : base(userManager, roleManager, optionsAccessor)
        {
            _claimProviders = claimProviders;
            _context = context;
        }

        /// <summary>
        /// Provider claims are appended last with AddClaims, so a provider that returns a claim
        /// type already set above adds a second claim of that type rather than replacing the first.
        /// </summary>
        protected override async Task<ClaimsIdentity> GenerateClaimsAsync(ApplicationUser user)
        {
            var identity = await base.GenerateClaimsAsync(user);

            // The UserTypeId claim is added only for positive values, so a user whose UserTypeId
            // is zero or less has no such claim at all.
            if (user.UserTypeId > 0)
            {
                identity.AddClaim(new Claim("UserTypeId", user.UserTypeId.ToString()));
            }
            
            identity.AddClaim(new Claim("UserID", user.Id.ToString()));
            identity.AddClaim(new Claim("ExternalUserID", user.UserID.ToString()));
            identity.AddClaim(new Claim("CompanyID", user.CompanyID.ToString()));
            identity.AddClaim(new Claim("CurrentSiteId", user.CurrentSiteID.ToString()));
            identity.AddClaim(new Claim("SiteFilterEnabled", user.SiteFilterEnabled ? "true" : "false"));
            // Id is a string, and only a numeric Id such as "42" gets an AccessibleSiteIds claim;
            // for any other Id the claim is absent.
            if (int.TryParse(user.Id, out var uidForScope))
            {
                var accessibleSites = SiteScope.ResolveAccessibleSiteIds(_context, uidForScope, user.CompanyID, user.CurrentSiteID);
                identity.AddClaim(new Claim("AccessibleSiteIds", SiteScope.Format(accessibleSites)));
            }
            // The enrolment flag is added only when MustEnrol returns true, so readers must treat
            // a missing claim as "not required".
            if (int.TryParse(user.Id, out var uid) && StrongCredentialPolicy.MustEnrol(_context, uid, user.UserTypeId))
                identity.AddClaim(new Claim("MustEnrolStrongCredential", "true"));
            // Null contact values become empty strings, so these three claims are always present,
            // while Language is left out entirely when it is blank.
            identity.AddClaim(new Claim("Email", user.Email ?? string.Empty));
            identity.AddClaim(new Claim("PhoneNumber", user.PhoneNumber ?? string.Empty)); 
            identity.AddClaim(new Claim("PreferredMethodOfContact", user.PreferredMethodOfContact ?? string.Empty));
            if (!string.IsNullOrWhiteSpace(user.Language)) identity.AddClaim(new Claim("Language", user.Language));

            // Providers are awaited one at a time in enumeration order, so each provider's claims
            // appear after those of the providers before it.
            foreach (var provider in _claimProviders)
            {
                var extraClaims = await provider.GetClaimsAsync(user);
                identity.AddClaims(extraClaims);
            }

            return identity;
        }
    }
}
