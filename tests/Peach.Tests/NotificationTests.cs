using System.Buffers.Text;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.Hubs;
using Peach.Core.Models.Notifications;
using Peach.Core.Notifications;
using Peach.Core.Services;
using Peach.Stubs.PushService;

namespace Peach.Tests;

public class NotificationTests : IAsyncLifetime
{
    /// <summary>The program with VAPID keys of its own, pruning a device after two failures.</summary>
    private class Factory : PeachFactory
    {
        /// <summary>
        /// Encodes raw bytes as URL-safe Base64 without padding.
        /// </summary>
        private static string Key(byte[] bytes) => Base64Url.EncodeToString(bytes);
        /// <summary>
        /// A new P-256 key pair per factory, exported with its private part so D is available. The
        /// public key is written as the uncompressed point: the byte 4 followed by the 32-byte X
        /// and Y, 65 bytes in all.
        /// </summary>
        private readonly ECParameters _vapid = ECDsa.Create(ECCurve.NamedCurves.nistP256).ExportParameters(true);

        /// <summary>
        /// A new dictionary is built on every read but always from the same _vapid, so the public
        /// and private keys stay a pair. The limit of 2 is what the pruning test counts against.
        /// </summary>
        protected override Dictionary<string, string?> Settings => new()
        {
            ["WebPush:Subject"] = "mailto:admin@acme.test",
            ["WebPush:PublicKey"] = Key([4, .. _vapid.Q.X!, .. _vapid.Q.Y!]),
            ["WebPush:PrivateKey"] = Key(_vapid.D!),
            ["WebPush:MaxFailuresBeforePrune"] = "2",
        };
    }

    private readonly Factory _factory = new();
    private WebApplication _pushService = null!;
    private HttpClient _push = null!;
    private HttpClient _client = null!;

    public async Task InitializeAsync()
    {
        _pushService = await PeachFactory.StartStandInAsync(PushServiceHost.Map);
        _push = new HttpClient { BaseAddress = new Uri(_pushService.Urls.First()) };
        // Signs in as the administrator, the user addressed as ID 1 by the sends and queries
        // below.
        _client = await _factory.AdminClientAsync();
    }

    public async Task DisposeAsync()
    {
        await _factory.DisposeAsync();
        await _pushService.DisposeAsync();
    }

    /// <summary>Registers a device the way the browser script does, with an endpoint the push service issued.</summary>
    private async Task<string> SubscribeAsync(bool installedApp, string? endpoint = null)
    {
        endpoint ??= (await (await _push.PostAsync("/subscriptions", null)).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("endpoint").GetString()!;
        // The browser's ECDH public key goes out as p256dh in the same 65-byte uncompressed form,
        // along with a random 16-byte auth secret; only public parameters are exported because
        // nothing here decrypts a push.
        var browserKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256).ExportParameters(false);
        var request = new HttpRequestMessage(HttpMethod.Post, "/Notifications/Subscribe")
        {
            Content = JsonContent.Create(new
            {
                endpoint,
                keys = new { p256dh = Base64Url.EncodeToString([4, .. browserKey.Q.X!, .. browserKey.Q.Y!]), auth = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(16)) },
                installedApp,
                label = installedApp ? "Phone" : "Laptop",
            }),
        };
        // Subscribe is a JSON post checked for antiforgery, so a token is first read from the
        // Preferences page and sent as a header.
        request.Headers.Add("RequestVerificationToken", await PeachFactory.TokenAsync(_client, "/Notifications/Preferences"));
        Assert.True((await _client.SendAsync(request)).IsSuccessStatusCode);
        return endpoint;
    }

    private async Task<int> PushesTo(string endpoint) =>
        (await _push.GetFromJsonAsync<int[]>(new Uri(endpoint).AbsolutePath))!.Length;

    private async Task SendAsync(Enum category)
    {
        // The service is resolved inside a scope of its own, which is disposed after the send; the
        // message targets user 1 only.
        using var scope = _factory.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<INotificationService>().SendAsync(new NotificationMessage
        {
            Category = category, Title = "Title", Message = "Body", UserIds = { 1 },
        });
    }

    [Fact]
    public async Task APreferenceIsSavedAndTheMandatoryInAppChannelStaysOn()
    {
        // The page offers Core.BackgroundJobs as a category before any preference has been saved.
        var page = await _client.GetStringAsync("/Notifications/Preferences");
        Assert.Contains("data-key=\"Core.BackgroundJobs\"", page);

        // Core.Security asks to turn in-app off, Core.BackgroundJobs sets its own flags, and
        // Not.A.Category is a key the program does not know.
        var request = new HttpRequestMessage(HttpMethod.Post, "/Notifications/Preferences")
        {
            Content = JsonContent.Create(new[]
            {
                new { Key = "Core.Security", InApp = false, Browser = false, InstalledApp = true },
                new { Key = "Core.BackgroundJobs", InApp = false, Browser = true, InstalledApp = false },
                new { Key = "Not.A.Category", InApp = true, Browser = true, InstalledApp = true },
            }),
        };
        request.Headers.Add("RequestVerificationToken", await PeachFactory.TokenAsync(_client, "/Notifications/Preferences"));
        Assert.True((await _client.SendAsync(request)).IsSuccessStatusCode);

        var saved = _factory.Context.GetNotificationPreferencesByUserId(1).ToDictionary(p => p.Category);
        // Only the two known keys are stored. Core.Security comes back with InApp true although
        // false was posted, while Core.BackgroundJobs keeps its posted false, so the mandatory
        // in-app rule applies per category.
        Assert.Equal(new[] { "Core.BackgroundJobs", "Core.Security" }, saved.Keys.Order());
        Assert.Equal((true, false, true), (saved["Core.Security"].InApp, saved["Core.Security"].Browser, saved["Core.Security"].InstalledApp));
        Assert.Equal((false, true, false), (saved["Core.BackgroundJobs"].InApp, saved["Core.BackgroundJobs"].Browser, saved["Core.BackgroundJobs"].InstalledApp));
    }

    [Fact]
    public async Task ANotificationIsStoredAndPushedOnlyOnTheChannelsItsCategoryAllows()
    {
        var laptop = await SubscribeAsync(installedApp: false);
        var phone = await SubscribeAsync(installedApp: true);

        // The hub connection identifies as user 1. The TaskCompletionSource completes on the first
        // ReceiveNotification, so the wait below is bounded at 10 seconds.
        var hub = await _factory.AdminHubAsync<NotificationHub>("hubs/notifications", c => c.User("1"));
        var inApp = new TaskCompletionSource<NotificationViewModel>();
        hub.On<NotificationViewModel>("ReceiveNotification", n => inApp.TrySetResult(n));

        // Security pushes to browsers, and to the installed app by inheriting that default.
        await SendAsync(CoreNotificationCategories.Security);
        Assert.Equal(("Title", "Core.Security"), ((await inApp.Task.WaitAsync(TimeSpan.FromSeconds(10))).Title, inApp.Task.Result.Category));
        await hub.DisposeAsync();
        // Background jobs push to neither by default.
        await SendAsync(CoreNotificationCategories.BackgroundJobs);

        // Security pushed once to the laptop and once to the phone, and background jobs to
        // neither, giving (1, 1). Both notifications are still stored, so the stored record does
        // not depend on the push channels.
        Assert.Equal((1, 1), (await PushesTo(laptop), await PushesTo(phone)));
        Assert.Equal(new[] { "Core.BackgroundJobs", "Core.Security" }, _factory.Context.GetNotificationsByUserId(1).Select(n => n.Category).Order());
        var devices = _factory.Context.GetPushSubscriptionsByUserId(1);
        // Every device that received a push has LastUsedAt set.
        Assert.All(devices, d => Assert.NotNull(d.LastUsedAt));

        // SendTest for Core.BackgroundJobs reports the channels it used: in-app on and browser
        // off, that category's default.
        var test = JsonDocument.Parse(await (await PeachFactory.PostFormAsync(_client, "/Notifications/Preferences",
            new() { ["categoryKey"] = "Core.BackgroundJobs" }, "/Notifications/SendTest")).Content.ReadAsStringAsync()).RootElement;
        Assert.True(test.GetProperty("inApp").GetBoolean());
        Assert.False(test.GetProperty("browser").GetBoolean());
    }

    [Fact]
    public async Task AGoneEndpointIsRemovedAndAFailingOneIsPrunedAfterTheLimit()
    {
        var gone = await SubscribeAsync(installedApp: false);
        await SubscribeAsync(installedApp: false, endpoint: "http://127.0.0.1:1/push/unreachable");
        await _push.DeleteAsync("/subscriptions/" + gone.Split('/').Last());

        // After one send, the gone device is removed at once and the failing one stays with
        // FailureCount 1. The second send brings it to 2, the configured limit, and it is pruned.
        await SendAsync(CoreNotificationCategories.Security);

        var left = Assert.Single(_factory.Context.GetPushSubscriptionsByUserId(1));
        Assert.Equal(("http://127.0.0.1:1/push/unreachable", 1), (left.Endpoint, left.FailureCount));
        await SendAsync(CoreNotificationCategories.Security);
        Assert.Empty(_factory.Context.GetPushSubscriptionsByUserId(1));
    }
}
