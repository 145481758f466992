/*
 * These tests cover the dashboard: which KPI widgets a user's type may list and render, how
 * settings from query strings reach a widget, how a chart's options survive HTML encoding, and how
 * SignalR pushes reach a company group. The four KPIData subclasses above are test widgets, and
 * the tests address them by ids of the form Peach_Tests_ plus the class name. Each test gets a
 * fresh factory and a signed-in administrator client.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Peach.Dashboard.KPI.Core;
using Peach.Dashboard.KPI.Hubs;

namespace Peach.Tests;

/// <summary>A banner widget whose one tile shows its Region setting.</summary>
public class RegionBannerKpi : KPIData
{
    public RegionBannerKpi()
    {
        KpiType = KpiTypes.Banner;
        Title = "Region banner";
    }

    public string Region { get; set; } = "All";

    /// <summary>
    /// The widget returns one key/value tile, so the rendered banner shows the current Region
    /// value.
    /// </summary>
    public override object GetData() => new[] { KeyValuePair.Create("Region", Region) };
}

/// <summary>A widget for a user type no test user has.</summary>
public class RestrictedKpi : KPIData
{
    public RestrictedKpi()
    {
        KpiType = KpiTypes.Banner;
        AllowedUserRoles = new List<int> { 999 };
    }

    public override object GetData() => Array.Empty<KeyValuePair<string, string>>();
}

/// <summary>A widget for user type 1, the administrator's type on a new database.</summary>
public class AdministratorsKpi : RestrictedKpi
{
    public AdministratorsKpi() => AllowedUserRoles = new List<int> { 1 };
}

/// <summary>A chart widget whose options hold quotes and an ampersand.</summary>
public class SalesChartKpi : KPIData
{
    public SalesChartKpi()
    {
        KpiType = KpiTypes.ApexCharts;
    }

    /// <summary>
    /// The title holds quotes and an ampersand, so the data-options attribute must be HTML-encoded
    /// and still decode to the same JSON.
    /// </summary>
    public override object GetData() => new { chart = new { type = "bar" }, title = new { text = "\"Q1\" & Q2" }, series = new[] { new { name = "Sales", data = new[] { 3, 5 } } } };
}

public class DashboardTests : IAsyncLifetime
{
    private const string BannerId = "Peach_Tests_RegionBannerKpi";
    private const string RestrictedId = "Peach_Tests_RestrictedKpi";

    private readonly PeachFactory _factory = new();
    private HttpClient _client = null!;

    public async Task InitializeAsync() => _client = await _factory.AdminClientAsync();
    public async Task DisposeAsync() => await _factory.DisposeAsync();

    [Fact]
    public async Task TheSettingsListAndTheWidgetsHoldOnlyWhatTheUsersTypeMaySee()
    {
        Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync("/Dashboard")).StatusCode);
        var list = await _client.GetStringAsync("/Dashboard/GetKPIModal");
        Assert.Contains($"data-kpi-id=\"{BannerId}\"", list);
        Assert.DoesNotContain(RestrictedId, list);
        Assert.Contains("data-kpi-id=\"Peach_Tests_AdministratorsKpi\"", list);

        // Settings come from the URL and from each item's own query. Item --1 overrides South with
        // North, item --2 falls back to South, and the restricted widget must be left out of the
        // answer.
        var batch = await _client.PostAsJsonAsync("/Dashboard/GetBatchKPIViews?Region=South", new[]
        {
            new { id = $"{BannerId}--1", query = new Dictionary<string, string> { ["Region"] = "North" } },
            new { id = $"{BannerId}--2", query = new Dictionary<string, string>() },
            new { id = $"{RestrictedId}--1", query = new Dictionary<string, string>() },
        });
        var views = JsonSerializer.Deserialize<Dictionary<string, string>>(await batch.Content.ReadAsStringAsync())!;

        // Order() makes the check independent of the dictionary's key order.
        Assert.Equal(new[] { $"{BannerId}--1", $"{BannerId}--2" }, views.Keys.Order());
        Assert.Contains(">North</div>", views[$"{BannerId}--1"]);
        Assert.Contains(">South</div>", views[$"{BannerId}--2"]);
        Assert.Equal("[{\"key\":\"Region\",\"value\":\"West\"}]", await _client.GetStringAsync($"/Dashboard/GetConfig/{BannerId}?Region=West"));
        // A setting that a request leaves out keeps its default, not the last request's value.
        Assert.Equal("[{\"key\":\"Region\",\"value\":\"All\"}]", await _client.GetStringAsync($"/Dashboard/GetConfig/{BannerId}"));
        // An unknown widget id gives 404, while a known but forbidden widget redirects to the
        // access-denied page.
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync("/Dashboard/GetKPIView/Peach_Tests_Nothing")).StatusCode);
        Assert.StartsWith("/Account/AccessDenied", (await _client.GetAsync($"/Dashboard/GetKPIView/{RestrictedId}")).Headers.Location!.PathAndQuery);
    }

    [Fact]
    public async Task AChartWidgetHandsItsOptionsIntactToTheDashboardScript()
    {
        var view = await _client.GetStringAsync("/Dashboard/GetKPIView/Peach_Tests_SalesChartKpi");
        // The options are read from the HTML attribute, decoded, and compared as JSON trees with
        // GetData serialized, so the encoding must round-trip exactly.
        var options = WebUtility.HtmlDecode(Regex.Match(view, "data-options=\"([^\"]*)\"").Groups[1].Value);
        Assert.True(JsonNode.DeepEquals(JsonSerializer.SerializeToNode(new SalesChartKpi().GetData()), JsonNode.Parse(options)));
    }

    [Fact]
    public async Task APushToTheCompanyGroupReachesAConnectedDashboard()
    {
        var hub = await _factory.AdminHubAsync<DashboardHub>("hubs/dashboard", c => c.Group(DashboardHub.CompanyGroup(1)));
        var received = new TaskCompletionSource<List<KeyValuePair<string, string>>>();
        // The handler is registered before any push. TrySetResult keeps only the first payload
        // that arrives.
        hub.On<List<KeyValuePair<string, string>>>(DashboardPush.KpiValueEvent, values => received.TrySetResult(values));

        var hubContext = _factory.Services.GetRequiredService<IHubContext<DashboardHub>>();
        // This site-level push is sent first. The test expects it not to reach this connection,
        // because the first payload received must be East.
        await hubContext.CompanySite(1, 2).UpdateKpiValuesAsync(new[] { KeyValuePair.Create("Region", "Other site") });
        await hubContext.Company(1).UpdateKpiValuesAsync(new[] { KeyValuePair.Create("Region", "East") });

        // The ten-second limit makes a lost push fail the test instead of hanging it.
        var values = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("East", Assert.Single(values).Value);
        await hub.DisposeAsync();
    }
}
