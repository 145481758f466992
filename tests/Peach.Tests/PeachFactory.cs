using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.DatabaseContext;
using Peach.Core.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Peach.Tests;

/// <summary>
/// The real program on a fresh SQLite file (the SQL Server stand-in). The enrollment check caches
/// its answer in static state and a schema.crc file, so both are reset for each new database.
/// </summary>
public class PeachFactory : WebApplicationFactory<Program>
{
    public const string AdminEmail = "admin@acme.test";
    public const string AdminPassword = "Str0ng!Pass";

    public string DatabaseFile { get; } = Path.Combine(Path.GetTempPath(), $"peach-test-{Guid.NewGuid():N}.db");

    public PeachFactory()
    {
        SystemEnrollmentService.IsSystemReadyCached = false;
        File.Delete("schema.crc");
    }

    protected virtual Dictionary<string, string?> Settings => new();

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:PeachCore", $"Data Source={DatabaseFile}");
        foreach (var (key, value) in Settings) builder.UseSetting(key, value);
    }

    public IPeachCoreDBContext Context => Services.GetRequiredService<IPeachCoreDBContext>();

    public HttpClient NewClient(string address = "http://localhost") => CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false, BaseAddress = new Uri(address) });

    /// <summary>GETs the form page, then posts the fields with the page's antiforgery token.</summary>
    public static async Task<HttpResponseMessage> PostFormAsync(HttpClient client, string formUrl, Dictionary<string, string> fields, string? postUrl = null)
    {
        fields = new Dictionary<string, string>(fields) { ["__RequestVerificationToken"] = await TokenAsync(client, formUrl) };
        return await client.PostAsync(postUrl ?? formUrl, new FormUrlEncodedContent(fields));
    }

    /// <summary>The antiforgery token of the form on a page.</summary>
    public static async Task<string> TokenAsync(HttpClient client, string url) =>
        Regex.Match(await client.GetStringAsync(url), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;

    public async Task<HttpResponseMessage> InstallAsync(HttpClient client, string companyName = "Acme", string password = AdminPassword, string adminEmail = AdminEmail) =>
        await PostFormAsync(client, "/Install", new()
        {
            ["CompanyName"] = companyName,
            ["PhoneNumber"] = "0123456789",
            ["AdminEmail"] = adminEmail,
            ["Password"] = password,
        });

    public async Task<HttpResponseMessage> SignInAsync(HttpClient client, string email = AdminEmail, string password = AdminPassword) =>
        await PostFormAsync(client, "/Account/Login", new() { ["Email"] = email, ["Password"] = password });

    /// <summary>A client signed in as the administrator of a freshly installed system.</summary>
    public async Task<HttpClient> AdminClientAsync(HttpClient? client = null)
    {
        client ??= NewClient();
        // The first request deploys the schema.
        await client.GetAsync("/");
        if (!Context.Users.Any())
        {
            Assert.Equal(HttpStatusCode.Redirect, (await InstallAsync(client)).StatusCode);
        }
        Assert.Equal(HttpStatusCode.Redirect, (await SignInAsync(client)).StatusCode);
        return client;
    }

    /// <summary>
    /// A started SignalR connection to one of the program's hubs, signed in as the administrator. The
    /// handshake ends before the hub counts the connection, so a probe goes to the target (the user or
    /// a group) until one arrives.
    /// </summary>
    public async Task<HubConnection> AdminHubAsync<THub>(string path, Func<IHubClients, IClientProxy> target) where THub : Hub
    {
        var cookies = string.Join("; ", (await SignInAsync(NewClient())).Headers.GetValues("Set-Cookie").Select(c => c.Split(';')[0]));
        var hub = new HubConnectionBuilder()
            .WithUrl(new Uri(Server.BaseAddress, path), o =>
            {
                o.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.LongPolling;
                o.HttpMessageHandlerFactory = _ => Server.CreateHandler();
                o.Headers["Cookie"] = cookies;
            })
            .Build();
        var counted = new TaskCompletionSource();
        using (hub.On("Probe", () => counted.TrySetResult()))
        {
            await hub.StartAsync();
            var clients = Services.GetRequiredService<IHubContext<THub>>().Clients;
            for (var tries = 0; !counted.Task.IsCompleted; tries++)
            {
                Assert.True(tries < 200, "The hub did not count the connection.");
                await target(clients).SendAsync("Probe");
                await Task.WhenAny(counted.Task, Task.Delay(50));
            }
        }
        return hub;
    }

    /// <summary>Starts a stand-in service in this process, on a free port of this machine.</summary>
    public static async Task<Microsoft.AspNetCore.Builder.WebApplication> StartStandInAsync(Action<Microsoft.AspNetCore.Builder.WebApplication> map)
    {
        var builder = Microsoft.AspNetCore.Builder.WebApplication.CreateBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        var app = builder.Build();
        map(app);
        await app.StartAsync();
        return app;
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(DatabaseFile);
    }
}
