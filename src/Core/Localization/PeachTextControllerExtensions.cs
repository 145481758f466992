using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;

namespace Peach.Core.Localization;

/// <summary>
/// Host-level text lookup for controllers, resolved from the request services.
/// Usage: <c>PeachText()["Help.Title"]</c>.
/// </summary>
public static class PeachTextControllerExtensions
{
    /// <summary>
    /// Resolves the localizer per call from the current request's services, so it needs a live
    /// HttpContext.
    /// </summary>
    public static IStringLocalizer<PeachText> PeachText(this ControllerBase controller)
    {
        return controller.HttpContext.RequestServices.GetRequiredService<IStringLocalizer<PeachText>>();
    }
}
