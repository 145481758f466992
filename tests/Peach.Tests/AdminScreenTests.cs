/*
 * These tests drive the company and user-type admin screens over HTTP as a signed-in
 * administrator, then check both the responses and the rows left in the factory's database
 * context. xUnit builds a new class instance for each test, so each test gets its own PeachFactory
 * and a fresh database, which is seeded with one company (Acme, in company 1) and one user type.
 * InitializeAsync signs in before the test runs, and DisposeAsync releases the factory. Successful
 * posts are judged by the redirect target in the Location header.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Peach.Core.Controllers;
using Peach.Core.DatabaseContext;
using Peach.Core.Interfaces;

namespace Peach.Tests;

public class CompanyScreenTests : IAsyncLifetime
{
    /// <summary>A page extension of the company edit page that keeps what it is handed.</summary>
    private class RecordingExtension : IPageExtension<CompanyController>
    {
        public List<JObject> Edited { get; } = new();
        public IEnumerable<string> Actions => new[] { "Edit" };
        public string PartialViewName => "_Form";
        public bool Create(JObject model) => true;
        public bool Edit(JObject model) { Edited.Add(model); return true; }
        public bool Delete(JObject model) => true;
        public bool Details(JObject model) => true;
    }

    private readonly PeachFactory _factory = new();
    private readonly RecordingExtension _extension = new();
    private HttpClient _client = null!;

    public async Task InitializeAsync()
    {
        _client = await _factory.AdminClientAsync();
    }

    public async Task DisposeAsync() => await _factory.DisposeAsync();

    /// <summary>
    /// These are the four fields a company form posts. Only the name varies, so a 300-character
    /// name can trip the length check while the other fields stay the same.
    /// </summary>
    private static Dictionary<string, string> Fields(string name) => new()
    {
        ["Name"] = name, ["EmailAddress"] = "info@x.test", ["ContactPerson"] = "Pat", ["ContactNumber"] = "011",
    };

    [Fact]
    public async Task CompaniesAreListedCreatedAndShown()
    {
        // A successful create redirects to the list rather than showing the form again.
        var created = await PeachFactory.PostFormAsync(_client, "/Company/Create", Fields("Globex"));
        Assert.Equal("/Company", created.Headers.Location!.OriginalString);

        // These are DataTables-style grid fields. draw is echoed back, and the search text "glob"
        // is matched against the searchable name column regardless of case, so it finds Globex.
        var grid = await _client.PostAsync("/Company/Get", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["draw"] = "3", ["start"] = "0", ["length"] = "10", ["search[value]"] = "glob",
            ["columns[0][data]"] = "name", ["columns[0][searchable]"] = "true", ["columns[0][orderable]"] = "true",
        }));
        var json = JsonDocument.Parse(await grid.Content.ReadAsStringAsync()).RootElement;
        // The expected (3, 2, 1) means draw 3 was echoed, there are 2 companies in all (seeded
        // Acme plus Globex), and 1 is left after the search.
        Assert.Equal((3, 2, 1), (json.GetProperty("draw").GetInt32(), json.GetProperty("recordsTotal").GetInt32(), json.GetProperty("recordsFiltered").GetInt32()));
        Assert.Equal("Globex", json.GetProperty("data")[0].GetProperty("name").GetString());

        // Details without an ID still shows Acme, the seeded company, rather than the Globex just
        // created.
        Assert.Contains("<h1 class=\"h3\">Acme</h1>", await _client.GetStringAsync("/Company/Details"));
    }

    [Fact]
    public async Task AnInvalidCompanyIsShownAgainWithItsErrors()
    {
        // A 300-character name fails validation. The form comes back with status 200 and the
        // message, and nothing is saved, so the single seeded company remains.
        var response = await PeachFactory.PostFormAsync(_client, "/Company/Create", Fields(new string('x', 300)));

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("Name may not be longer than 256 characters.", await response.Content.ReadAsStringAsync());
        Assert.Single(_factory.Context.Companies);
    }

    [Fact]
    public async Task EditingACompanySavesItAndRunsItsPageExtensions()
    {
        // This builds a second client whose services add the recording extension. Redirects are
        // not followed, so the Location after the edit can be read. The asserts below show it
        // shares the database that _factory.Context reads.
        var client = _factory.WithWebHostBuilder(b => b.ConfigureTestServices(s => s.AddSingleton<IPageExtension<CompanyController>>(_extension)))
            .CreateClient(new() { AllowAutoRedirect = false });
        await _factory.SignInAsync(client);
        var company = Assert.Single(_factory.Context.Companies);
        Assert.Contains("value=\"Acme\"", await client.GetStringAsync($"/Company/Edit/{company.ID}"));

        var fields = Fields("Acme Holdings");
        fields["ID"] = company.ID.ToString();
        var response = await PeachFactory.PostFormAsync(client, $"/Company/Edit/{company.ID}", fields, "/Company/Edit");

        // A successful edit goes to /Dashboard, whereas create returns to /Company.
        Assert.Equal("/Dashboard", response.Headers.Location!.OriginalString);
        Assert.Equal("Acme Holdings", _factory.Context.GetCompanyByID(company.ID).Name);
        // The extension got exactly one model, and it holds the new name, so it ran on the posted
        // data.
        Assert.Equal("Acme Holdings", (string?)Assert.Single(_extension.Edited)["Name"]);
    }
}

public class UserTypeScreenTests : IAsyncLifetime
{
    private readonly PeachFactory _factory = new();
    private HttpClient _client = null!;

    public async Task InitializeAsync() => _client = await _factory.AdminClientAsync();
    public async Task DisposeAsync() => await _factory.DisposeAsync();

    [Fact]
    public async Task AUserTypeIsCreatedInTheEditorsCompanyWithNoPermissions()
    {
        var response = await PeachFactory.PostFormAsync(_client, "/UserTypes/Create", new() { ["Name"] = "Clerk", ["Force2FA"] = "false" });

        Assert.Equal("/UserTypes", response.Headers.Location!.OriginalString);
        var clerk = Assert.Single(_factory.Context.UserTypes, t => t.Name == "Clerk");
        // The new type starts with an empty permission list and the editor's company, 1.
        Assert.Equal(("[]", 1), (clerk.AccessRight, clerk.CompanyID));
        var grid = await _client.PostAsync("/UserTypes/Get", new FormUrlEncodedContent(new Dictionary<string, string> { ["length"] = "-1" }));
        // recordsTotal counts every row, so the seeded type plus Clerk make 2.
        Assert.Equal(2, JsonDocument.Parse(await grid.Content.ReadAsStringAsync()).RootElement.GetProperty("recordsTotal").GetInt32());
    }

    [Fact]
    public async Task ManagingPermissionsSavesOnlyKeysTheEditorMayGrant()
    {
        var clerk = _factory.Context.UserTypes.Add(new UserType { Name = "Clerk", AccessRight = "[]", CompanyID = 1 });
        Assert.Contains("value=\"Core.Company.View\"", await _client.GetStringAsync($"/UserTypes/ManagePermissions/{clerk.ID}"));

        // The form is built by hand because selectedKeys repeats, which a dictionary of fields
        // cannot carry. The antiforgery token is fetched from the same page first.
        var response = await _client.PostAsync("/UserTypes/ManagePermissions", new FormUrlEncodedContent(new[]
        {
            KeyValuePair.Create("__RequestVerificationToken", await PeachFactory.TokenAsync(_client, $"/UserTypes/ManagePermissions/{clerk.ID}")),
            KeyValuePair.Create("userGroupId", clerk.ID.ToString()),
            KeyValuePair.Create("selectedKeys", "Core.Company.View"),
            KeyValuePair.Create("selectedKeys", "Not.A.Permission"),
        }));

        Assert.Equal("/UserTypes", response.Headers.Location!.OriginalString);
        // Not.A.Permission is dropped, so only the grantable key is stored, as a one-item JSON
        // array.
        Assert.Equal("[\"Core.Company.View\"]", _factory.Context.GetUserTypeByID(clerk.ID).AccessRight);
    }

    [Fact]
    public async Task EditingAUserTypeKeepsItsPermissions()
    {
        var clerk = _factory.Context.UserTypes.Add(new UserType { Name = "Clerk", AccessRight = "[\"Core.Company.View\"]", CompanyID = 1 });

        // AccessRight is posted as well, to show that the edit form cannot change permissions.
        var response = await PeachFactory.PostFormAsync(_client, $"/UserTypes/Edit/{clerk.ID}",
            new() { ["ID"] = clerk.ID.ToString(), ["Name"] = "Clerks", ["Force2FA"] = "false", ["AccessRight"] = "[\"Not.A.Permission\"]" }, "/UserTypes/Edit");

        Assert.Equal("/UserTypes", response.Headers.Location!.OriginalString);
        var saved = _factory.Context.GetUserTypeByID(clerk.ID);
        // The name changes, but AccessRight keeps its stored value and the posted one is ignored.
        Assert.Equal(("Clerks", "[\"Core.Company.View\"]"), (saved.Name, saved.AccessRight));
    }

    [Fact]
    public async Task AUserTypeOfAnotherCompanyCannotBeOpened()
    {
        var other = _factory.Context.UserTypes.Add(new UserType { Name = "Foreign", AccessRight = "[]", CompanyID = 99 });

        // Both pages answer 404 for a type in company 99, not the editor's company 1.
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/UserTypes/Edit/{other.ID}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await _client.GetAsync($"/UserTypes/ManagePermissions/{other.ID}")).StatusCode);
    }
}
