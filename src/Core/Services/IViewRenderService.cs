using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;

namespace Peach.Core.Services;

/// <summary>
/// Interface for rendering Razor views to strings outside MVC context
/// </summary>
public interface IViewRenderService
{
    /// <summary>
    /// Renders a view to a string asynchronously
    /// </summary>
    Task<string> RenderToStringAsync(string viewName, object model, ControllerContext controllerContext);
}
