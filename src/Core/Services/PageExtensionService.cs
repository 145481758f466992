using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.Interfaces;

namespace Peach.Core.Services
{
    /// <summary>One extension of one action of a controller's page.</summary>
    public class PageExtensionModel<TController> where TController : Controller
    {
        public IPageExtension<TController> ExtensionInstance { get; set; } = null!;
        public string PartialViewName { get; set; } = null!;
    }

    /// <summary>
    /// Finds the registered page extensions of a controller that join a given action.
    /// </summary>
    public class PageExtensionService
    {
        private readonly IServiceProvider _services;

        public PageExtensionService(IServiceProvider services) => _services = services;

        public IEnumerable<PageExtensionModel<TController>> GetExtensionsForAction<TController>(string action)
            where TController : Controller
            => _services.GetServices<IPageExtension<TController>>()
                .Where(e => e.Actions.Contains(action, StringComparer.OrdinalIgnoreCase))
                .Select(e => new PageExtensionModel<TController> { ExtensionInstance = e, PartialViewName = e.PartialViewName })
                .ToList();
    }
}
