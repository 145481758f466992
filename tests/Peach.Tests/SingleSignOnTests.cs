using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Peach.Core.DatabaseContext;
using Peach.Stubs.OidcProvider;

namespace Peach.Tests;

public class SingleSignOnTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own factory.
    /// </summary>
    private readonly PeachFactory _factory = new();
    /// <summary>
    /// Both are assigned in InitializeAsync, which xUnit runs before each test, so they start out
    /// null-forgiven.
    /// </summary>
    private WebApplication _provider = null!;
    private HttpClient _admin = null!;

    public async Task InitializeAsync()
    {
        // The provider is a separate host, and its first URL becomes the Authority of the provider
        // row added in AnActiveProviderSignsInTheUserItsLoginIsLinkedTo.
        _provider = await PeachFactory.StartStandInAsync(OidcProviderHost.Map);
        // Sign-in cookies of the external flow are secure, so the portal is reached over https.
        _admin = await _factory.AdminClientAsync(Client());
    }

    public async Task DisposeAsync()
    {
        await _factory.DisposeAsync();
        await _provider.DisposeAsync();
    }

    /// <summary>
    /// Each call returns a separate client, and the tests use a new one for each new visitor.
    /// </summary>
    private HttpClient Client() => _factory.NewClient("https://localhost");

    /// <summary>
    /// These are the form fields for one provider, and the callback path comes from the scheme, so
    /// "stub" gives /signin-stub.
    /// </summary>
    private static Dictionary<string, string> Provider(string scheme, string authority) => new()
    {
        ["SchemeName"] = scheme, ["DisplayName"] = "Stub " + scheme, ["ProviderType"] = "OIDC", ["Authority"] = authority,
        ["ClientId"] = "peach", ["ClientSecret"] = "secret", ["CallbackPath"] = "/signin-" + scheme, ["IsActive"] = "true",
    };

    /// <summary>Follows a challenge through the provider, signing in there as the given e-mail, back to the portal.</summary>
    private async Task<HttpResponseMessage> ThroughProviderAsync(HttpClient client, HttpResponseMessage challenge, string email)
    {
        // A plain client with no portal cookies and no automatic redirects plays the browser's
        // visit to the provider, so the provider's redirect can be read instead of followed.
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        var authorized = await browser.GetAsync(challenge.Headers.Location + "&email=" + Uri.EscapeDataString(email));
        Assert.Equal(HttpStatusCode.Redirect, authorized.StatusCode);
        // Only the path and query of the provider's redirect are kept, so the callback reaches the
        // portal through the client's own base address and cookies, which hold the state the
        // challenge set.
        var callback = await client.GetAsync(authorized.Headers.Location!.PathAndQuery);
        // The callback answers with another redirect, and the response from that target is what
        // gets returned, so callers read where the page sends them.
        return await client.GetAsync(callback.Headers.Location!.OriginalString);
    }

    [Fact]
    public async Task ProvidersAreCreatedCheckedEditedAndDeleted()
    {
        // This authority is never contacted here; only its stored value is compared.
        var created = await PeachFactory.PostFormAsync(_admin, "/OidcConfiguration/Create", Provider("stub", "http://127.0.0.1:1"), "/OidcConfiguration/Save");
        Assert.Equal("/OidcConfiguration", created.Headers.Location!.OriginalString);
        // Options are read from the portal's container under the scheme name, which shows that the
        // saved row registered a named OpenID Connect scheme.
        var options = _factory.Services.GetRequiredService<IOptionsMonitor<OpenIdConnectOptions>>();
        Assert.Equal("http://127.0.0.1:1", options.Get("stub").Authority);
        // The same scheme name with a different authority must be refused on the form page instead
        // of adding a second row, and the Single check below confirms only one row exists.
        var duplicate = await PeachFactory.PostFormAsync(_admin, "/OidcConfiguration/Create", Provider("stub", "http://127.0.0.1:2"), "/OidcConfiguration/Save");
        Assert.Contains("Another provider already uses this scheme name.", await duplicate.Content.ReadAsStringAsync());

        var row = Assert.Single(_factory.Context.OidcProviderConfigs);
        var edit = Provider("stub", "http://127.0.0.1:3");
        // The edit carries the row's id and turns the provider off, so both the new authority and
        // the inactive flag must reach the database.
        edit["Id"] = row.Id.ToString();
        edit["IsActive"] = "false";
        await PeachFactory.PostFormAsync(_admin, $"/OidcConfiguration/Edit/{row.Id}", edit, "/OidcConfiguration/Save");
        var edited = _factory.Context.GetOidcProviderConfigById(row.Id);
        Assert.Equal(("http://127.0.0.1:3", false), (edited.Authority, edited.IsActive));
        // The scheme's options, built once, are built again from the saved row.
        Assert.Equal("http://127.0.0.1:3", options.Get("stub").Authority);
        Assert.Contains("http://127.0.0.1:3", await _admin.GetStringAsync("/OidcConfiguration"));

        // Delete is posted from the list page with an empty set of fields, and only the id in the
        // URL selects the row.
        await PeachFactory.PostFormAsync(_admin, "/OidcConfiguration", new(), $"/OidcConfiguration/Delete/{row.Id}");
        Assert.Empty(_factory.Context.OidcProviderConfigs);
    }

    [Fact]
    public async Task AnActiveProviderSignsInTheUserItsLoginIsLinkedTo()
    {
        _factory.Context.OidcProviderConfigs.Add(new OidcProviderConfig
        {
            SchemeName = "stub", DisplayName = "Stub", ProviderType = "OIDC", Authority = _provider.Urls.First(),
            ClientId = "peach", ClientSecret = "secret", CallbackPath = "/signin-stub", IsActive = true,
        });
        var visitor = Client();
        // An active provider is offered on the login page under its display name.
        Assert.Contains("Sign in with Stub", await visitor.GetStringAsync("/Account/Login"));

        // The sign-in at the provider succeeds, but no user has that external login yet, so the
        // portal refuses it.
        var unlinked = await ThroughProviderAsync(visitor,
            await PeachFactory.PostFormAsync(visitor, "/Account/Login", new() { ["provider"] = "stub" }, "/Account/ExternalLogin"), PeachFactory.AdminEmail);
        Assert.Contains("not linked to an account", await unlinked.Content.ReadAsStringAsync());

        // The signed-in administrator links the same external identity through LinkLogin, and the
        // stored login pairs the scheme with the e-mail as provider key and user id 1.
        var linked = await ThroughProviderAsync(_admin,
            await PeachFactory.PostFormAsync(_admin, "/Account/ExternalLogins", new() { ["provider"] = "stub" }, "/Account/LinkLogin"), PeachFactory.AdminEmail);
        Assert.Equal("/Account/ExternalLogins", linked.Headers.Location!.OriginalString);
        var login = Assert.Single(_factory.Context.UserLogins);
        Assert.Equal(("stub", PeachFactory.AdminEmail, 1), (login.LoginProvider, login.ProviderKey, login.UserId));

        // The same flow that was refused before now signs the visitor in, because a linked login
        // row exists.
        var signedIn = await ThroughProviderAsync(visitor,
            await PeachFactory.PostFormAsync(visitor, "/Account/Login", new() { ["provider"] = "stub" }, "/Account/ExternalLogin"), PeachFactory.AdminEmail);
        Assert.Equal("/", signedIn.Headers.Location!.OriginalString);
        Assert.Contains("Welcome, admin@acme.test", await visitor.GetStringAsync("/"));
        // This counts every Login audit row in the database, so it also includes entries written
        // before the external sign-in.
        Assert.Equal(2, _factory.Context.AuditTrails.Count(a => a.Page == "Login"));

        // With two-factor sign-in on, the provider's sign-in is finished with the authenticator's code.
        var key = await StrongCredentialTests.AuthenticatorKeyAsync(_admin);
        await PeachFactory.PostFormAsync(_admin, "/Account/EnableAuthenticator", new() { ["code"] = StrongCredentialTests.Totp(key) });
        // A new client is used because the visitor and admin clients already hold sign-in cookies.
        var twoFactor = Client();
        var challenged = await ThroughProviderAsync(twoFactor,
            await PeachFactory.PostFormAsync(twoFactor, "/Account/Login", new() { ["provider"] = "stub" }, "/Account/ExternalLogin"), PeachFactory.AdminEmail);
        // StartsWith is used because the redirect may carry a query after the path.
        Assert.StartsWith("/Account/LoginWith2fa", challenged.Headers.Location!.OriginalString);
        var finished = await PeachFactory.PostFormAsync(twoFactor, "/Account/LoginWith2fa", new() { ["code"] = StrongCredentialTests.Totp(key) });
        Assert.Equal("/", finished.Headers.Location!.OriginalString);
    }
}
