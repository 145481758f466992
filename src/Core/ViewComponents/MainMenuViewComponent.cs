/*
 * A view component that renders the main menu for the current user.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Peach.Core.Models.Navigation;
using Peach.Core.Services;
using System.Threading.Tasks;

namespace Peach.Core.ViewComponents
{
    public class MainMenuViewComponent : ViewComponent
    {
        private readonly NavMenuManager _menuManager;

        public MainMenuViewComponent(NavMenuManager menuManager)
        {
            _menuManager = menuManager;
        }

        public async Task<IViewComponentResult> InvokeAsync()
        {
            // NavMenuManager builds the menu for the signed-in principal, and the menu becomes the
            // model of the component's default view.
            var menu = await _menuManager.GetMenuAsync(UserClaimsPrincipal);

            return View(menu);
        }
    }
}
