using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Peach.Core;

namespace Peach.Dashboard.KPI.Hubs;

/// <summary>
/// Live dashboard updates. Each connection joins its company's group and its company-and-site
/// group, which DashboardPush addresses.
/// </summary>
[Authorize]
public class DashboardHub : Hub
{
    public static string CompanyGroup(int companyId) => $"company-{companyId}";

    public static string CompanySiteGroup(int companyId, int siteId) => $"company-{companyId}-site-{siteId}";

    public override async Task OnConnectedAsync()
    {
        var user = Context.User!;
        var companyId = user.CompanyID();
        await Groups.AddToGroupAsync(Context.ConnectionId, CompanyGroup(companyId));
        if (user.CurrentSiteId() is int siteId)
        {
            await Groups.AddToGroupAsync(Context.ConnectionId, CompanySiteGroup(companyId, siteId));
        }
        await base.OnConnectedAsync();
    }
}

/// <summary>New series for one ApexCharts widget.</summary>
public class ApexChartUpdate
{
    public string Id { get; set; }
    public object Series { get; set; }
}
