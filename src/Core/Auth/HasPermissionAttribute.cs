/*
 * Turns one or more permission values into an authorization policy name. An enum contributes its
 * GetDescription text and any other value its string form, and several values are joined with
 * semicolons, for example "A;B", which PermissionPolicyProvider splits again.
 */
using Microsoft.AspNetCore.Authorization;
using Peach.Core.Helpers;
using System;
using System.Collections.Generic;

namespace Peach.Core.Auth
{
    public class HasPermissionAttribute : AuthorizeAttribute
    {
        public HasPermissionAttribute(object permissionEnum)
        {
            if (permissionEnum is Enum e)
            {
                Policy = e.GetDescription();
            }
            else
            {
                Policy = permissionEnum.ToString();
            }
        }

        public HasPermissionAttribute(params object[] permissions)
        {
            var policies = new List<string>();

            foreach (var p in permissions)
            {
                if (p is Enum e)
                {
                    policies.Add(e.GetDescription());
                }
                else
                {
                    // A null entry becomes an empty segment, as in "A;;B", which the provider's
                    // split then discards.
                    policies.Add(p?.ToString() ?? string.Empty);
                }
            }
            Policy = string.Join(";", policies);
        }
    }
}
