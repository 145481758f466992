using System.Security.Claims;
using Peach.Core.Interfaces;
using Peach.Core.Models.Navigation;

namespace Peach.Core.Services
{
    /// <summary>
    /// Builds the main menu from every registered menu provider, each of which leaves out what the
    /// user may not open.
    /// </summary>
    public class NavMenuManager
    {
        private readonly IEnumerable<IMenuProvider> _providers;

        public NavMenuManager(IEnumerable<IMenuProvider> providers) => _providers = providers;

        public async Task<List<MenuItem>> GetMenuAsync(ClaimsPrincipal user)
        {
            var items = new List<MenuItem>();
            foreach (var provider in _providers)
            {
                items.AddRange(await provider.GetMenuItemsAsync(user));
            }
            return items.OrderBy(i => i.Order).ThenBy(i => i.Title).ToList();
        }
    }
}
