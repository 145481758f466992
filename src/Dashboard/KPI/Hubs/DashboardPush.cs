/*
 * Lets server-side services push live updates to dashboard browsers through the DashboardHub
 * context. Extension methods first choose the audience: the SignalR group for a company, or for
 * one site within a company. They then send on one of two client event names. ApexChart updates
 * carry the widget ID with its series, while the broadcast form sends the series alone. KPI value
 * updates send key/value pairs, and a lazy sequence is turned into a list first so it is
 * enumerated only once before serialization.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR;

namespace Peach.Dashboard.KPI.Hubs;

/// <summary>
/// Helpers for pushing widget updates from server-side services to
/// connected dashboard clients.
///
/// Send from any DI service:
/// <code>
/// await _hubContext
///     .CompanySite(companyId, siteId)
///     .UpdateApexChartAsync("chart--MyApp.Widgets.RootCause", series);
/// </code>
/// </summary>
public static class DashboardPush
{
    /// <summary>
    /// Clients listen for these event names, so changing either stops updates reaching the existing
    /// client handlers.
    /// </summary>
    public const string ApexChartEvent = "updateApexChart";
    /// <summary>
    /// Carries the key/value list sent by UpdateKpiValuesAsync.
    /// </summary>
    public const string KpiValueEvent  = "kpidynamicUpdate";

    // ── Group targeting extensions ────────────────────────────────────────

    public static IClientProxy Company(
        this IHubContext<DashboardHub> hub, int companyId)
        => hub.Clients.Group(DashboardHub.CompanyGroup(companyId));

    /// <summary>
    /// Narrows delivery to the group for a single site of a company; Company reaches the company's
    /// whole group.
    /// </summary>
    public static IClientProxy CompanySite(
        this IHubContext<DashboardHub> hub, int companyId, int siteId)
        => hub.Clients.Group(DashboardHub.CompanySiteGroup(companyId, siteId));

    // ── Typed push methods on IClientProxy ───────────────────────────────

    /// <param name="chartId">Full widget ID, e.g. "chart--MyApp.Widgets.ApexChart"</param>
    /// <param name="series">Array of { name, data } objects matching the chart’s series shape</param>
    public static Task UpdateApexChartAsync(
        this IClientProxy clients,
        string chartId,
        object series,
        CancellationToken cancellationToken = default)
        => clients.SendAsync(
            ApexChartEvent,
            new ApexChartUpdate { Id = chartId, Series = series },
            cancellationToken);

    /// <param name="series">Bare series array, sent without a chart ID</param>
    public static Task BroadcastApexChartAsync(
        this IClientProxy clients,
        object series,
        CancellationToken cancellationToken = default)
        => clients.SendAsync(ApexChartEvent, series, cancellationToken);
    
    /// <param name="values">
    /// Keyed pairs, e.g.:
    /// <c>[new("Active Drivers", "2 438"), new("Accidents", "421")]</c>
    /// </param>
    public static Task UpdateKpiValuesAsync(
        this IClientProxy clients,
        IEnumerable<KeyValuePair<string, string>> values,
        CancellationToken cancellationToken = default)
        => clients.SendAsync(
            KpiValueEvent,
            values as IList<KeyValuePair<string, string>> ?? values.ToList(),
            cancellationToken);
}
