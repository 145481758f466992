/*
 * Serves the dashboard's KPI widgets to authenticated users: a widget ID is turned into a registry
 * key, the registered KPI instance is checked against the caller's user type, and query-string
 * values are bound onto its settings before its data is read. That data then goes to a chart,
 * HTML, banner or map view, or comes back as JSON. The registry holds one shared instance per KPI
 * type, so every read goes through BindAndGetData. It locks that instance and restores its
 * settings afterwards, so one request's values never leak into another. A batch endpoint renders
 * many widgets in one call.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Peach.Core;
using Peach.Core.Attributes;
using Peach.Core.Services;
using Peach.Dashboard.KPI.Core;
using Peach.Dashboard.KPI.Extensions;
using Peach.Dashboard.KPI.Hubs;
using System.Collections.Concurrent;
using System.Reflection;
using System.Security.Claims;

namespace Peach.Dashboard.KPI.Controllers;
/// <summary>
/// One widget in a batch request: its widget ID, and query values that override the shared query
/// string for that widget only.
/// </summary>
public class KpiBatchItem
{
    public string Id { get; set; }
    public Dictionary<string, string> Query { get; set; }
}

[DefaultController]
[Authorize]
public class DashboardController(IKpiRegistry registry, IHubContext<DashboardHub> hubContext, IViewRenderService viewRenderService) : Controller
{
    private readonly IKpiRegistry _registry = registry;
    private readonly IHubContext<DashboardHub> _hubContext = hubContext;
    private readonly IViewRenderService viewRenderService = viewRenderService;



    public virtual ActionResult Index() { return View(); }

    /// <summary>
    /// Keeps the text before the first "--" and turns underscores into dots, so "Sales_Revenue--2"
    /// becomes the registry key "Sales.Revenue"; an ID without "--" is used whole.
    /// </summary>
    private static string TypeNameFromWidgetId(string id)
        => id.Split(["--"], StringSplitOptions.None)[0].Replace("_", ".");

    private static bool IsAllowedFor(KPIData kpi, ClaimsPrincipal user)
    {
        // A missing UserTypeId claim counts as 0, and a non-numeric claim makes Convert.ToInt32
        // throw; an empty role list or a role of 0 opens the KPI to every user type.
        int userType = Convert.ToInt32(user.FindFirst("UserTypeId")?.Value ?? "0");
        return kpi.AllowedUserRoles.Count == 0 ||
               kpi.AllowedUserRoles.Contains(0) ||
               kpi.AllowedUserRoles.Contains(userType);
    }


    private static void BindProperties(
        Peach.Dashboard.KPI.Core.KPIData instance,
        Microsoft.AspNetCore.Http.IQueryCollection sharedQuery,
        IDictionary<string, string> instanceQuery = null)
    {
        // Keys match property names case-insensitively, and only the first value of a repeated
        // query key is used.
        var queryDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (var key in sharedQuery.Keys)
        {
            var val = sharedQuery[key].FirstOrDefault();
            if (!string.IsNullOrEmpty(val)) queryDict[key] = val;
        }

        // Per-widget values are applied after the shared ones so they win, and empty values are
        // dropped, so an empty override never clears a shared value.
        if (instanceQuery != null)
            foreach (var kv in instanceQuery)
                if (!string.IsNullOrEmpty(kv.Value)) queryDict[kv.Key] = kv.Value;

        foreach (var prop in instance.GetType().GetProperties())
        {
            // The type and the role list are never taken from the query, so a caller cannot change
            // how a KPI renders or who may see it.
            if (prop.Name == nameof(KPIData.KpiType) ||
                prop.Name == nameof(KPIData.AllowedUserRoles)) continue;
            if (!queryDict.TryGetValue(prop.Name, out var val)) continue;
            // A value that fails to convert leaves the property as it was instead of failing the
            // request.
            try { prop.SetValue(instance, ConvertValue(val, prop.PropertyType)); }
            catch { /* skip on type mismatch */ }
        }
    }

    private static object ConvertValue(string val, Type targetType)
    {
        // Nullable targets convert to their underlying type, so "3" binds to an int? as 3; enum
        // names match case-insensitively.
        var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
        if (underlying == typeof(Guid)) return Guid.Parse(val);
        if (underlying.IsEnum)          return System.Enum.Parse(underlying, val, true);
        return Convert.ChangeType(val, underlying);
    }

    private static object BindAndGetData(
        KPIData kpiData,
        IQueryCollection sharedQuery,
        IDictionary<string, string> instanceQuery = null)
    {
        // Concurrent requests for the same KPI queue here, so binding, GetData and the restore run
        // as one step per request.
        lock (kpiData)
        {
            // The instance is shared: its settings are put back after each use, so a setting that a
            // request leaves out keeps its default, not another request's value.
            var settings = kpiData.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0)
                .Select(p => (Property: p, Value: p.GetValue(kpiData))).ToList();
            try
            {
                BindProperties(kpiData, sharedQuery, instanceQuery);
                return kpiData.GetData();
            }
            finally
            {
                foreach (var (property, value) in settings)
                {
                    property.SetValue(kpiData, value);
                }
            }
        }
    }

    public ActionResult GetKPIView(string id)
    {
        var typeName = TypeNameFromWidgetId(id);
        if (!_registry.Kpis.TryGetValue(typeName, out var baseInstance))
            return NotFound();
        if (!IsAllowedFor(baseInstance, User))
            return Forbid();

        var data = BindAndGetData(baseInstance, Request.Query);

        // HTML KPIs use a view named after the last part of the type name ("Sales.Revenue" uses
        // "Revenue"); any other type gives 400.
        return baseInstance.KpiType switch
        {
            KpiTypes.ApexCharts => View("apexchart", data),
            KpiTypes.Html       => View(typeName.Split('.').Last(), data),
            KpiTypes.Banner     => View("KpiBanner", data),
            KpiTypes.Map        => View("Map", data),
            _                   => BadRequest(),
        };
    }
    //To return the KPI's on the Dashboard Settings Tab
    public ActionResult GetKPIModal()
    {
        // Applies the same role rule as IsAllowedFor, so the settings list offers only KPIs that
        // GetKPIView would serve to this user.
        int userType = Convert.ToInt32(User.FindFirst("UserTypeId")?.Value ?? "0");
        var list = _registry.Kpis.Values
            .Where(x =>
                x.AllowedUserRoles.Count == 0 ||
                x.AllowedUserRoles.Contains(0) ||
                x.AllowedUserRoles.Contains(userType))
            .Select(x => new KpiModule(x, x.GetType().FullName))
            .ToList();
        return View(list);
    }

    //return the json data of the KPI 
    public ActionResult GetConfig(string id)
    {
        var typeName = TypeNameFromWidgetId(id);
        if (_registry.Kpis.TryGetValue(typeName, out var baseInstance))
        {
            if (!IsAllowedFor(baseInstance, User))
                return Forbid();
            // Returns the bound KPI's data as JSON instead of rendering it.
            var data = BindAndGetData(baseInstance, Request.Query);
            return Json(data);
        }
        return NotFound();
    }

    [HttpPost]
    public async Task<IActionResult> GetBatchKPIViews([FromBody] List<KpiBatchItem> items)
    {
        // Items are handled concurrently, so results are collected in a thread-safe map keyed by
        // widget ID; with duplicate IDs, whichever finishes last is kept.
        var response = new ConcurrentDictionary<string, string>();
        var sharedQuery = Request.Query;

        await Task.WhenAll(items.Select(async item =>
        {
            var typeName = TypeNameFromWidgetId(item.Id);
            // Unknown, forbidden or unrenderable items are left out of the response, not reported
            // as errors.
            if (!_registry.Kpis.TryGetValue(typeName, out var baseInstance)) return;
            if (!IsAllowedFor(baseInstance, User)) return;

            var data = BindAndGetData(baseInstance, sharedQuery, item.Query);

            string viewName = baseInstance.KpiType switch
            {
                KpiTypes.ApexCharts => "apexchart",
                KpiTypes.Html       => typeName.Split('.').Last(),
                KpiTypes.Banner     => "KpiBanner",
                KpiTypes.Map        => "Map",
                _                   => null,
            };

            if (viewName == null) return;

            try
            {
                response[item.Id] = await viewRenderService.RenderToStringAsync(viewName, data, ControllerContext);
            }
            catch (Exception ex)
            {
                // A render failure becomes inline markup for that widget only, so one broken KPI
                // does not fail the whole batch.
                response[item.Id] = $"<span> {typeName}<br/> oops:{ex.Message}</br>{ex.InnerException?.Message}</span>";
            }
        }));

        return Json(response);
    }
   
}
