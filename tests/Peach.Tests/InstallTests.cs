/*
 * Drives the first-run install flow of a fresh program over HTTP and then checks the rows it
 * wrote. Each test instance owns one PeachFactory. It uses NewClient to make requests,
 * InstallAsync to post the setup form and Context to read the database back. Because nothing is
 * seeded beforehand, every test starts before install has run.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.Services;

namespace Peach.Tests;

/// <summary>
/// IAsyncLifetime lets xUnit await the factory's disposal after each test; there is nothing to
/// prepare, so InitializeAsync completes at once.
/// </summary>
public class InstallTests : IAsyncLifetime
{
    private readonly PeachFactory _factory = new();

    public Task InitializeAsync() => Task.CompletedTask;
    public async Task DisposeAsync() => await _factory.DisposeAsync();

    [Fact]
    public async Task FirstRequestOnAFreshDatabaseLandsOnTheInstallScreen()
    {
        // A page is requested before install. The client does not follow the redirect, so the test
        // can read its Location header.
        var response = await _factory.NewClient().GetAsync("/Company");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Equal("/Install", response.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task SetupCreatesTheCompanyItsSiteAndTheAdministratorThenInstallCloses()
    {
        var client = _factory.NewClient();

        // Posts the setup form with the factory's default values, which the assertions below
        // expect to be the company Acme and PeachFactory.AdminEmail.
        var response = await _factory.InstallAsync(client);

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        var context = _factory.Context;
        var company = Assert.Single(context.Companies);
        Assert.Equal("Acme", company.Name);
        var province = Assert.Single(context.Provinces);
        Assert.Equal(("Default Province", company.ID), (province.Name, province.CompanyID));
        var region = Assert.Single(context.Regions);
        Assert.Equal(("Default Region", province.ID), (region.Name, region.ProvinceID));
        var site = Assert.Single(context.Sites);
        Assert.Equal(("Head Office", region.ID, company.ID), (site.Name, site.RegionID, site.CompanyID));
        var adminType = Assert.Single(context.UserTypes);
        Assert.Equal("Administrator", adminType.Name);
        // The administrator type must hold exactly every discovered permission key that carries no
        // warning. AccessRight is a JSON array of keys, so both sides are sorted first and stored
        // order does not matter.
        var expectedKeys = _factory.Services.GetRequiredService<PermissionDiscoveryService>().GetAllPermissions()
            .Where(p => p.Warning == null).Select(p => p.Key).OrderBy(k => k);
        Assert.Equal(expectedKeys, System.Text.Json.JsonSerializer.Deserialize<List<string>>(adminType.AccessRight)!.OrderBy(k => k));
        var admin = Assert.Single(context.Users);
        Assert.Equal((PeachFactory.AdminEmail, adminType.ID, company.ID, site.ID), (admin.EmailAddress, admin.UserTypeID, admin.CompanyID, admin.DefaultSiteID));
        var link = Assert.Single(context.UserSiteLinks);
        Assert.Equal((admin.ID, site.ID, true), (link.UserID, link.SiteID, link.Active));

        // After install, the same client is no longer sent to /Install, and /Install itself now
        // redirects away, so the form cannot be reached again.
        var next = await client.GetAsync("/Company");
        Assert.NotEqual("/Install", next.Headers.Location?.AbsolutePath);
        Assert.Equal(HttpStatusCode.Redirect, (await client.GetAsync("/Install")).StatusCode);
    }

    [Theory]
    [InlineData("", "Str0ng!Pass", PeachFactory.AdminEmail, "Company name is required.")]
    [InlineData("Acme", "weak", PeachFactory.AdminEmail, "Passwords must be at least")]
    // Identity refuses this user name only once the company and its site are written.
    [InlineData("Acme", "Str0ng!Pass", "o'brien@acme.test", "is invalid, can only contain letters or digits.")]
    public async Task AnEmptyFieldAWeakPasswordOrARefusedUserNameIsShownOnTheFormAndNothingIsWritten(string companyName, string password, string adminEmail, string message)
    {
        // Status 200 means the form was shown again instead of redirecting. For the third row, the
        // empty tables show that the company and site written before Identity's refusal were not
        // left behind.
        var response = await _factory.InstallAsync(_factory.NewClient(), companyName, password, adminEmail);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
        Assert.Empty(_factory.Context.Companies);
        Assert.Empty(_factory.Context.Sites);
        Assert.Empty(_factory.Context.UserTypes);
        Assert.Empty(_factory.Context.Users);
    }
}
