/*
 * Grants a PermissionRequirement when the current user holds a claim of type "Permission" whose
 * value equals the requirement's permission string.
 */
using Microsoft.AspNetCore.Authorization;
using System.Threading.Tasks;

namespace Peach.Core.Auth.Handlers
{
    public class PermissionRequirement : IAuthorizationRequirement
    {
        public string Permission { get; }
        public PermissionRequirement(string permission)
        {
            Permission = permission;
        }
    }

    public class PermissionAuthorizationHandler : AuthorizationHandler<PermissionRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
        {
            var user = context.User;
            if (user == null)
            {
                return Task.CompletedTask;
            }

            // Both type and value are compared with ordinal, case-sensitive equality. Fail is
            // never called, so a missing claim leaves the requirement unmet, and another handler
            // may still satisfy it.
            var hasPermission = user.HasClaim(c => c.Type == "Permission" && c.Value == requirement.Permission);

            if (hasPermission)
            {
                context.Succeed(requirement);
            }

            return Task.CompletedTask;
        }
    }
}
