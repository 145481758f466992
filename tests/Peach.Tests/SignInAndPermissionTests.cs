/*
 * Covers sign-in, sign-out, permission checks and the menu, plus URL language prefixes and the
 * permission status screen in two further classes. Each class owns a PeachFactory. Most install
 * the program in InitializeAsync, so company 1, its site and the administrator exist before a test
 * starts. CreateClerkAsync adds a user type holding given permission keys and a user of that type;
 * the tests sign that user in to see what the keys allow.
 */
using System.Net;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.DatabaseContext;
using Peach.Core.Models.Auth;
using Peach.Core.Services;

namespace Peach.Tests;

public class SignInAndPermissionTests : IAsyncLifetime
{
    private readonly PeachFactory _factory = new();

    public async Task InitializeAsync() => await _factory.InstallAsync(_factory.NewClient());
    public async Task DisposeAsync() => await _factory.DisposeAsync();

    /// <summary>A user of a new type "Clerk" holding the given permission keys.</summary>
    private async Task<UserType> CreateClerkAsync(params string[] keys)
    {
        // AccessRight is the JSON array of the given keys, such as ["Core.Company.View"], or []
        // when none are passed; company 1 and site 1 are the ones install created.
        var type = _factory.Context.UserTypes.Add(new UserType { Name = "Clerk", AccessRight = System.Text.Json.JsonSerializer.Serialize(keys), CompanyID = 1 });
        using var scope = _factory.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserManager<ApplicationUser>>();
        // Created through Identity's UserManager in a scope of its own. It reuses the
        // administrator's password, which the sign-in calls below that pass only an e-mail rely
        // on.
        var result = await users.CreateAsync(new ApplicationUser { UserName = "clerk@acme.test", Email = "clerk@acme.test", UserTypeId = type.ID, CompanyID = 1, CurrentSiteID = 1 }, PeachFactory.AdminPassword);
        Assert.True(result.Succeeded);
        return type;
    }

    [Fact]
    public async Task SigningInLandsOnHomeWithTheMenuAndWritesTheLoginAuditRow()
    {
        var client = _factory.NewClient();

        var response = await _factory.SignInAsync(client);

        // A successful sign-in redirects to the home page, whose menu links to Company for the
        // administrator.
        Assert.Equal("/", response.Headers.Location!.OriginalString);
        var home = await client.GetStringAsync("/");
        Assert.Contains("href=\"/Company\"", home);
        var admin = Assert.Single(_factory.Context.Users);
        // Exactly one Login audit row, naming the administrator and their company.
        var audit = Assert.Single(_factory.Context.AuditTrails, a => a.Page == "Login");
        Assert.Equal(($"{PeachFactory.AdminEmail} logged in successfully.", admin.ID, admin.CompanyID), (audit.Message, audit.UserID, audit.CompanyID));
        Assert.NotNull(_factory.Context.GetUserByID(admin.ID).LastLoginDate);

        // Logging out is a form post with a token from the home page; afterwards the home page
        // sends the client to the login page.
        var signedOut = await PeachFactory.PostFormAsync(client, "/", new(), "/Account/Logout");
        Assert.Equal("/Account/Login", signedOut.Headers.Location!.OriginalString);
        Assert.StartsWith("/Account/Login", (await client.GetAsync("/")).Headers.Location!.PathAndQuery);
    }

    [Theory]
    [InlineData(PeachFactory.AdminEmail, "Wr0ng!Pass")]
    [InlineData("nobody@acme.test", PeachFactory.AdminPassword)]
    public async Task AWrongPasswordOrUnknownEmailDoesNotSignIn(string email, string password)
    {
        var client = _factory.NewClient();

        var response = await _factory.SignInAsync(client, email, password);

        // A failed sign-in answers 200 with the form and shows the same message for a wrong
        // password and an unknown e-mail. It leaves the client signed out and writes no audit row.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("The e-mail address or password is not right.", await response.Content.ReadAsStringAsync());
        Assert.StartsWith("/Account/Login", (await client.GetAsync("/")).Headers.Location!.PathAndQuery);
        Assert.DoesNotContain(_factory.Context.AuditTrails, a => a.Page == "Login");
    }

    [Fact]
    public async Task AMissingPermissionIsRefusedUntilItIsGrantedAndTheGroupInvalidated()
    {
        // A Clerk with no keys at all.
        var type = await CreateClerkAsync();
        var client = _factory.NewClient();
        await _factory.SignInAsync(client, "clerk@acme.test");

        Assert.StartsWith("/Account/AccessDenied", (await client.GetAsync("/Plugin")).Headers.Location!.PathAndQuery);

        // Core.Company.Edit alone is enough to open /Plugin once the change is seen.
        type.AccessRight = "[\"Core.Company.Edit\"]";
        _factory.Context.UserTypes.Update(type);
        // The keys are cached until the group is invalidated.
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Plugin")).StatusCode);
        // Drops the cached keys for this type, so the next request reads the new AccessRight.
        _factory.Services.GetRequiredService<PermissionService>().InvalidateGroup(type.ID);

        var page = await client.GetAsync("/Plugin");
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.Contains("Plugins", await page.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task AUserWhoMayOnlyViewCompaniesCannotCreateOrChangeOne()
    {
        await CreateClerkAsync("Core.Company.View");
        var client = _factory.NewClient();
        await _factory.SignInAsync(client, "clerk@acme.test");
        var fields = new Dictionary<string, string> { ["ID"] = "1", ["Name"] = "Changed" };

        // With only Core.Company.View, both the edit post and the create post are refused, and the
        // company keeps its name Acme.
        Assert.StartsWith("/Account/AccessDenied", (await PeachFactory.PostFormAsync(client, "/Company/Edit/1", fields, "/Company/Edit")).Headers.Location!.PathAndQuery);
        Assert.StartsWith("/Account/AccessDenied", (await PeachFactory.PostFormAsync(client, "/Company/Create", fields)).Headers.Location!.PathAndQuery);
        Assert.Equal("Acme", Assert.Single(_factory.Context.Companies).Name);
    }

    [Fact]
    public async Task TheMenuListsOnlyTheScreensTheUserMayOpen()
    {
        // Edit without View does not bring the Company link, while Plugin and Dashboard are
        // listed.
        await CreateClerkAsync("Core.Company.Edit");
        var client = _factory.NewClient();
        await _factory.SignInAsync(client, "clerk@acme.test");

        var home = await client.GetStringAsync("/");

        Assert.Contains("href=\"/Plugin\"", home);
        Assert.Contains("href=\"/Dashboard\"", home);
        Assert.DoesNotContain("href=\"/Company\"", home);
        Assert.DoesNotContain("href=\"/UserTypes\"", home);
        Assert.DoesNotContain("href=\"/Reports\"", home);
    }
}

/// <summary>
/// Runs the program with URL language prefixes turned on and English listed before French.
/// </summary>
public class UrlLanguageTests : IAsyncLifetime
{
    private class Factory : PeachFactory
    {
        protected override Dictionary<string, string?> Settings => new()
        {
            ["Localization:UrlPrefix"] = "true",
            ["Localization:Languages:0"] = "en",
            ["Localization:Languages:1"] = "fr",
        };
    }

    private readonly Factory _factory = new();

    public async Task InitializeAsync() => await _factory.InstallAsync(_factory.NewClient());
    public async Task DisposeAsync() => await _factory.DisposeAsync();

    [Fact]
    public async Task ALanguagePrefixRoutesToTheSamePageInThatLanguage()
    {
        var client = _factory.NewClient();

        // The same login page is served in French under /fr, with its form posting back under /fr,
        // and in English without a prefix.
        var french = await client.GetStringAsync("/fr/Account/Login");
        var plain = await client.GetStringAsync("/Account/Login");

        Assert.Contains("<html lang=\"fr\">", french);
        Assert.Contains("action=\"/fr/Account/Login\"", french);
        Assert.Contains("<html lang=\"en\">", plain);

        // A sign-in under /fr holds on the default language's URLs too, and each page lists its alternates.
        Assert.Equal("/fr", (await PeachFactory.PostFormAsync(client, "/fr/Account/Login", new() { ["Email"] = PeachFactory.AdminEmail, ["Password"] = PeachFactory.AdminPassword })).Headers.Location!.OriginalString);
        // The sign-in made under /fr also opens /Company without a prefix, rendered in English.
        var company = await client.GetAsync("/Company");
        Assert.Equal(HttpStatusCode.OK, company.StatusCode);
        Assert.Contains("<html lang=\"en\">", await company.Content.ReadAsStringAsync());
        var frenchCompany = await client.GetStringAsync("/fr/Company");
        // The French page lists absolute alternates for both languages, and x-default points at
        // the unprefixed English URL.
        Assert.Contains("<link rel=\"alternate\" hreflang=\"en\" href=\"http://localhost/Company\" />", frenchCompany);
        Assert.Contains("<link rel=\"alternate\" hreflang=\"fr\" href=\"http://localhost/fr/Company\" />", frenchCompany);
        Assert.Contains("<link rel=\"alternate\" hreflang=\"x-default\" href=\"http://localhost/Company\" />", frenchCompany);
    }
}

public class UserManagementTests : IAsyncLifetime
{
    private readonly PeachFactory _factory = new();

    /// <summary>
    /// Nothing is installed here; the test gets its administrator client itself.
    /// </summary>
    public Task InitializeAsync() => Task.CompletedTask;
    public async Task DisposeAsync() => await _factory.DisposeAsync();

    [Fact]
    public async Task ThePermissionStatusScreenOpensWithItsUserFilter()
    {
        var client = await _factory.AdminClientAsync();

        var page = await client.GetStringAsync("/UserManagement/UMKPermissionStatus");

        var admin = Assert.Single(_factory.Context.Users);
        // The user filter offers the administrator as an option, with their ID as its value and
        // their e-mail as its label.
        Assert.Contains($"<option value=\"{admin.ID}\">{PeachFactory.AdminEmail}</option>", page);
    }
}
