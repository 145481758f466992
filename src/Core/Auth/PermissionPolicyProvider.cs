/*
 * Supplies authorization policies, returning a registered policy when the default provider knows
 * the name and otherwise building one from the name itself, read as a semicolon-separated list of
 * permissions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using System.Threading.Tasks;

namespace Peach.Core.Auth
{
    public class PermissionPolicyProvider : DefaultAuthorizationPolicyProvider
    {
        public PermissionPolicyProvider(IOptions<AuthorizationOptions> options) : base(options)
        {
        }

        public override async Task<AuthorizationPolicy> GetPolicyAsync(string policyName)
        {
            var policy = await base.GetPolicyAsync(policyName);

            // "A;B" becomes a policy that passes when the user has a "Permission" claim whose
            // value is either A or B; one matching value is enough.
            if (policy == null)
            {
                var permissions = policyName.Split(';', StringSplitOptions.RemoveEmptyEntries);

                policy = new AuthorizationPolicyBuilder()
                    .RequireClaim("Permission", permissions)
                    .Build();
            }
            return policy;
        }
    }
}
