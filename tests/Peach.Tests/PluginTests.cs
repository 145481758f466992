/*
 * Runs the program on a temporary content root whose plugin settings file turns SamplePlugin on
 * and Other off. The tests check that the active plugin's controller, menu entry, claim, KPI and
 * report take effect, and that the plugin list toggles a plugin by rewriting that file. Factory
 * creates the folder and its files before the program starts. InitializeAsync primes the
 * process-wide report list once, and DisposeAsync removes the folder after the program has
 * stopped.
 */
using System.IO.Compression;
using System.Net;
using System.Text.Json.Nodes;
using Peach.Core.Controllers;

namespace Peach.Tests;

public class PluginTests : IAsyncLifetime
{
    /// <summary>
    /// The program with a content root of its own, whose appsettings.Plugins.json turns the sample
    /// plugin (copied into the plugins folder by the build) on.
    /// </summary>
    private class Factory : PeachFactory
    {
        /// <summary>
        /// A new temporary folder for each factory, deleted in DisposeAsync.
        /// </summary>
        public string ContentRoot { get; } = Directory.CreateTempSubdirectory("peach-plugins-").FullName;

        public Factory()
        {
            Directory.CreateDirectory(Path.Combine(ContentRoot, "node_modules"));
            // Where ReportsController writes a report's embedded view.
            Directory.CreateDirectory(Path.Combine(ContentRoot, "Views", "Reports"));
            // ReportsController.Reports is static, so it is emptied here and filled again by this
            // program's first /Reports request.
            ReportsController.Reports.Clear();
            // Written before any client exists, so the program reads SamplePlugin as active and
            // Other as inactive; the toggle test later reads this same file back.
            File.WriteAllText(Path.Combine(ContentRoot, "appsettings.Plugins.json"),
                "{ \"PluginSettings\": { \"SamplePlugin\": { \"IsActive\": true }, \"Other\": { \"IsActive\": false } } }");
        }

        /// <summary>
        /// contentRoot points the program at the temporary folder.
        /// </summary>
        protected override Dictionary<string, string?> Settings => new() { ["contentRoot"] = ContentRoot };
    }

    private readonly Factory _factory = new();
    private HttpClient _client = null!;

    public async Task InitializeAsync()
    {
        _client = await _factory.AdminClientAsync();
        // The process keeps the report list found here, so no later program writes the plugin's view into src/.
        await _client.GetAsync("/Reports");
    }

    public async Task DisposeAsync()
    {
        await _factory.DisposeAsync();
        // Deleted only after the factory is disposed, since the running program still uses files
        // under it.
        Directory.Delete(_factory.ContentRoot, recursive: true);
    }

    [Fact]
    public async Task AnActivePluginsControllerMenuClaimsAndKpiTakeEffect()
    {
        // The plugin's claims provider added its claim at sign-in.
        Assert.Equal("Hello from the sample plugin, admin@acme.test", await _client.GetStringAsync("/Sample"));
        // The home page menu links to the plugin's controller, and the KPI picker offers its KPI
        // under the id SamplePlugin_SampleKpi.
        Assert.Contains("href=\"/Sample\"", await _client.GetStringAsync("/"));
        Assert.Contains("data-kpi-id=\"SamplePlugin_SampleKpi\"", await _client.GetStringAsync("/Dashboard/GetKPIModal"));
    }

    [Fact]
    public async Task APluginsReportRendersWithTheViewItsAssemblyShips()
    {
        Assert.Contains("Sample companies", await _client.GetStringAsync("/Reports"));
        // Opens the plugin's report; the later HtmlReport and GetCSV requests name no report, so
        // they render the one opened here.
        await _client.GetAsync("/Reports/ViewReport?report=SampleReport&name=Sample");

        // The table holds the installed company and its administrator type. The Excel export is a
        // zip whose shared strings hold the same values.
        Assert.Matches(@"<td>Acme</td>\s*<td>Administrator</td>", await _client.GetStringAsync("/Reports/HtmlReport"));
        using var zip = new ZipArchive(new MemoryStream(await _client.GetByteArrayAsync("/Reports/GetCSV")));
        using var reader = new StreamReader(zip.GetEntry("xl/sharedStrings.xml")!.Open());
        Assert.Contains("Administrator", await reader.ReadToEndAsync());
    }

    [Fact]
    public async Task ThePluginListShowsTheSettingsAndAToggleWritesTheFile()
    {
        var list = await _client.GetStringAsync("/Plugin");
        Assert.Matches(@"<td>SamplePlugin</td>\s*<td>\s*<span class=""badge bg-success"">Active", list);
        Assert.Matches(@"<td>Other</td>\s*<td>\s*<span class=""badge bg-secondary"">Inactive", list);

        // Posts Other's name with a token from /Plugin. The file then shows Other switched on
        // while SamplePlugin keeps its setting.
        var response = await PeachFactory.PostFormAsync(_client, "/Plugin", new() { ["pluginName"] = "Other" }, "/Plugin/ToggleStatus");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        var settings = JsonNode.Parse(File.ReadAllText(Path.Combine(_factory.ContentRoot, "appsettings.Plugins.json")))!["PluginSettings"]!;
        Assert.True(settings["Other"]!["IsActive"]!.GetValue<bool>());
        Assert.True(settings["SamplePlugin"]!["IsActive"]!.GetValue<bool>());
    }
}
