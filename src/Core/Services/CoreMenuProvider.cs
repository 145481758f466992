/*
 * Builds the core navigation menu for a signed-in user from a fixed table of entries. Anonymous
 * users get an empty list. Otherwise an entry is kept when it names no controller, or when the
 * user passes every named authorization policy on that controller's class.
 */
using System.Reflection;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Peach.Core.Controllers;
using Peach.Core.Interfaces;
using Peach.Core.Models.Navigation;
using Peach.Dashboard.KPI.Controllers;

namespace Peach.Core.Services
{
    /// <summary>
    /// The core's own screens. Each entry is shown only to a user who passes the authorization
    /// policies its controller declares.
    /// </summary>
    public class CoreMenuProvider : IMenuProvider
    {
        /// <summary>
        /// Order comes from the position in this array, so reordering entries reorders the menu.
        /// </summary>
        private static readonly (string Title, string Url, string Icon, Type? Controller)[] Entries =
        {
            ("Dashboard", "~/Dashboard", "fa-tachometer", typeof(DashboardController)),
            ("Company", "~/Company", "fa-building", typeof(CompanyController)),
            ("User Types", "~/UserTypes", "fa-users", typeof(UserTypesController)),
            ("Single Sign-On", "~/OidcConfiguration", "fa-key", typeof(OidcConfigurationController)),
            ("Plugins", "~/Plugin", "fa-plug", typeof(PluginController)),
            ("Reports", "~/Reports", "fa-file-text-o", typeof(ReportsController)),
            ("Notification Preferences", "~/Notifications/Preferences", "fa-bell", null),
        };

        private readonly IAuthorizationService _authorization;

        public CoreMenuProvider(IAuthorizationService authorization) => _authorization = authorization;

        public async Task<List<MenuItem>> GetMenuItemsAsync(ClaimsPrincipal user)
        {
            var items = new List<MenuItem>();
            if (user.Identity?.IsAuthenticated != true) return items;
            // The index is taken before filtering, so hidden entries leave gaps: if only the
            // Notification Preferences entry passes, it still has Order 6.
            foreach (var (entry, order) in Entries.Select((e, i) => (e, i)))
            {
                if (entry.Controller == null || await MayOpenAsync(user, entry.Controller))
                {
                    items.Add(new MenuItem { Title = entry.Title, Url = entry.Url, Icon = entry.Icon, Order = order });
                }
            }
            return items;
        }

        private async Task<bool> MayOpenAsync(ClaimsPrincipal user, Type controller)
        {
            // Only attributes with a Policy count. An [Authorize] with roles or no policy is
            // ignored here, and a controller with no such attribute is open.
            foreach (var policy in controller.GetCustomAttributes<AuthorizeAttribute>().Select(a => a.Policy).Where(p => p != null))
            {
                if (!(await _authorization.AuthorizeAsync(user, policy!)).Succeeded) return false;
            }
            return true;
        }
    }
}
