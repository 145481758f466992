using System.Collections.Concurrent;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Services
{
    /// <summary>
    /// Gives each request "Permission" claims holding the keys of the user type's AccessRight. A
    /// type's keys are cached; InvalidateGroup drops them so a change counts on the next request.
    /// </summary>
    public class PermissionService : IClaimsTransformation
    {
        public const string ClaimType = "Permission";

        private readonly IPeachCoreDBContext _context;
        private readonly ConcurrentDictionary<int, IReadOnlyList<string>> _keys = new();

        public PermissionService(IPeachCoreDBContext context) => _context = context;

        /// <summary>The permission keys of a user type; none for an unknown type or unreadable rights.</summary>
        public IReadOnlyList<string> GetPermissions(int userTypeId) => _keys.GetOrAdd(userTypeId, id =>
        {
            var accessRight = _context.UserTypes.Get(id)?.AccessRight;
            try
            {
                return string.IsNullOrEmpty(accessRight)
                    ? Array.Empty<string>()
                    : System.Text.Json.JsonSerializer.Deserialize<List<string>>(accessRight) ?? new List<string>();
            }
            catch (System.Text.Json.JsonException)
            {
                return Array.Empty<string>();
            }
        });

        public void InvalidateGroup(int userTypeId) => _keys.TryRemove(userTypeId, out _);

        public Task<ClaimsPrincipal> TransformAsync(ClaimsPrincipal principal)
        {
            if (principal.Identity is ClaimsIdentity { IsAuthenticated: true } identity
                && !identity.HasClaim(c => c.Type == ClaimType)
                && int.TryParse(principal.FindFirst("UserTypeId")?.Value, out var userTypeId))
            {
                identity.AddClaims(GetPermissions(userTypeId).Select(key => new Claim(ClaimType, key)));
            }
            return Task.FromResult(principal);
        }
    }
}
