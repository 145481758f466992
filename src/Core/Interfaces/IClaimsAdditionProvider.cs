using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using Peach.Core.Models.Auth;

namespace Peach.Core.Interfaces
{
    /// <summary>
    /// Interface for providing additional claims when building a user's claims principal.
    /// Implement this interface and register it in DI to add custom claims during login.
    /// </summary>
    public interface IClaimsAdditionProvider
    {
        /// <summary>
        /// Gets additional claims to add to the user's claims principal.
        /// </summary>
        /// <param name="user">The user being authenticated</param>
        /// <returns>Collection of claims to add</returns>
        Task<IEnumerable<Claim>> GetClaimsAsync(ApplicationUser user);
    }
}
