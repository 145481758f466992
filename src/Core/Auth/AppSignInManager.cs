/*
 * Extends the sign-in manager so that each successful password or external login stamps the user
 * with the current UTC time as the last login date. Results that did not succeed, such as failed,
 * locked-out or two-factor-pending sign-ins, are returned unchanged and nothing is written.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Peach.Core.DatabaseContext;
using Peach.Core.Models.Auth;
using System;

namespace Peach.Core.Auth
{
    public class AppSignInManager : SignInManager<ApplicationUser>
    {
        public AppSignInManager(UserManager<ApplicationUser> userManager,IHttpContextAccessor contextAccessor,IUserClaimsPrincipalFactory<ApplicationUser> claimsFactory, IOptions<IdentityOptions> optionsAccessor,ILogger<SignInManager<ApplicationUser>> logger, 
            IAuthenticationSchemeProvider schemes,IUserConfirmation<ApplicationUser> confirmation) : base(userManager, contextAccessor, claimsFactory, optionsAccessor, logger, schemes, confirmation)
        {
        }

        public override async Task<SignInResult> PasswordSignInAsync(ApplicationUser user, string password, bool isPersistent, bool lockoutOnFailure)
        {
            var result = await base.PasswordSignInAsync(user, password, isPersistent, lockoutOnFailure);
            if (result.Succeeded) await UpdateLastLoginDateAsync(user);
            return result; 
        }
        /// <summary>
        /// The base method finds the user internally but does not return it, so after a success the
        /// user is looked up again by provider and key, and the stamp is skipped if that lookup
        /// returns null.
        /// </summary>
        public override async Task<SignInResult> ExternalLoginSignInAsync(string loginProvider, string providerKey, bool isPersistent, bool bypassTwoFactor)
        {
            var result = await base.ExternalLoginSignInAsync(loginProvider, providerKey, isPersistent, bypassTwoFactor);
            if (result.Succeeded)
            {
                var user = await UserManager.FindByLoginAsync(loginProvider, providerKey);
                if (user != null) await UpdateLastLoginDateAsync(user);
            }
            return result;
        }

        /// <summary>
        /// The IdentityResult from UpdateAsync is not checked, so a failed save leaves the sign-in
        /// result as it was.
        /// </summary>
        private async Task UpdateLastLoginDateAsync(ApplicationUser user)
        {
            user.LastLoginDate = DateTime.UtcNow;
            await UserManager.UpdateAsync(user);
        }
    }
}
