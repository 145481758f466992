using Peach.Core.Models.Navigation;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Peach.Core.Interfaces
{
    /// <summary>
    /// Interface for modules to provide navigation menu items.
    /// Implement this interface and register it in DI to contribute menu items.
    /// The core app uses this to dynamically build the navigation menu.
    /// </summary>
    public interface IMenuProvider
    {
        /// <summary>
        /// Gets menu items for the current user.
        /// The provider should handle permission filtering internally.
        /// </summary>
        /// <param name="user">The current user's claims principal for permission checking</param>
        /// <returns>List of menu items to add to the navigation, or empty list if no menu items or user lacks permission</returns>
        Task<List<MenuItem>> GetMenuItemsAsync(ClaimsPrincipal user);
    }
}
