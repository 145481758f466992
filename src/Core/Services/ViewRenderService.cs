/*
 * Renders a Razor view with a given model into a string, using the calling controller's context,
 * its model state and temp data.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;

namespace Peach.Core.Services;

/// <summary>
/// Renders a view of the calling controller (found as View(name) would find it) to a string.
/// </summary>
public class ViewRenderService : IViewRenderService
{
    private readonly IRazorViewEngine _viewEngine;
    private readonly ITempDataProvider _tempDataProvider;

    public ViewRenderService(IRazorViewEngine viewEngine, ITempDataProvider tempDataProvider)
    {
        _viewEngine = viewEngine;
        _tempDataProvider = tempDataProvider;
    }

    public async Task<string> RenderToStringAsync(string viewName, object model, ControllerContext controllerContext)
    {
        // isMainPage false makes the engine treat the view as partial, so _ViewStart files and
        // their layout are not applied.
        var result = _viewEngine.FindView(controllerContext, viewName, isMainPage: false);
        if (!result.Success)
        {
            throw new InvalidOperationException($"Couldn't find view '{viewName}'");
        }
        using var writer = new StringWriter();
        // The ViewData shares the controller's ModelState, so validation errors show in the
        // rendered output.
        var viewData = new ViewDataDictionary(new Microsoft.AspNetCore.Mvc.ModelBinding.EmptyModelMetadataProvider(), controllerContext.ModelState) { Model = model };
        var context = new ViewContext(controllerContext, result.View, viewData,
            new TempDataDictionary(controllerContext.HttpContext, _tempDataProvider), writer, new HtmlHelperOptions());
        // Output goes to the StringWriter and is read back once rendering completes.
        await result.View.RenderAsync(context);
        return writer.ToString();
    }
}
