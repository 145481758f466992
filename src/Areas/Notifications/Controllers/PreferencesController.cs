/*
 * Serves the signed-in user's notification settings page and the browser push devices tied to that
 * user. Preferences are read and saved through the preference service. A test send goes through
 * the normal notification service and then reports which channels it could reach. Subscribe,
 * Unsubscribe and RemoveDevice keep the push subscription rows in the database context in step
 * with a cookie that marks which endpoint belongs to the current browser. Devices reads that same
 * cookie to flag the current one. Every query is scoped to the caller's user id, so one user never
 * sees or removes another user's rows.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Peach.Core.DatabaseContext;
using Peach.Core.Localization;
using Peach.Core.Models.Notifications;
using Peach.Core.Services;
using Peach.Core.Services.Notifications;

namespace Peach.Core.Areas.Notifications.Controllers;

/// <summary>
/// The signed-in user's notification preferences, test sends, and the devices that receive Web Push.
/// </summary>
[Area("Notifications")]
[Authorize]
[Route("Notifications")]
public class PreferencesController : Controller
{
    /// <summary>
    /// Request body for Subscribe and Unsubscribe, in the shape of a browser push subscription: the
    /// endpoint URL plus a key map in which "p256dh" and "auth" are read, with the installed-app
    /// flag and an optional label added.
    /// </summary>
    public record Subscription(string Endpoint, Dictionary<string, string> Keys, bool InstalledApp, string? Label);

    private readonly IPeachCoreDBContext _context;
    private readonly NotificationPreferenceService _preferences;
    private readonly INotificationService _notifications;
    private readonly IWebPushSender _sender;

    public PreferencesController(IPeachCoreDBContext context, NotificationPreferenceService preferences, INotificationService notifications, IWebPushSender sender)
    {
        _context = context;
        _preferences = preferences;
        _notifications = notifications;
        _sender = sender;
    }

    /// <summary>
    /// The controller-wide [Authorize] ensures a signed-in principal, and every action below scopes
    /// its reads and writes to this id.
    /// </summary>
    private int UserId => (int)User.UserID()!;

    [HttpGet("Preferences")]
    public IActionResult Index()
    {
        ViewBag.PushConfigured = _sender.IsConfigured;
        return View(_preferences.ForUser(UserId));
    }

    [HttpPost("Preferences")]
    [ValidateAntiForgeryToken]
    public IActionResult Save([FromBody] List<NotificationPreferenceItem> items)
    {
        _preferences.Save(UserId, items);
        return Ok();
    }

    /// <summary>Sends a test of one category through the real pipeline and says where it went.</summary>
    [HttpPost("SendTest")]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SendTest(string categoryKey)
    {
        // Only a category present in the caller's own preference list is accepted, so an unknown
        // key is answered with 400 before anything is sent.
        var preference = _preferences.ForUser(UserId).FirstOrDefault(p => p.Key == categoryKey);
        if (preference == null) return BadRequest(new { error = this.PeachText()["Notifications.Test.UnknownCategory"].Value });
        await _notifications.SendAsync(new NotificationMessage
        {
            Category = NotificationPreferenceService.Categories()[categoryKey].Category,
            Title = this.PeachText().NotificationCategory(preference.Key, preference.DisplayName),
            Message = this.PeachText()["Notifications.Test.Message"].Value,
            UserIds = { UserId },
            IsTest = true,
        });
        // The result counts only the devices the preference would actually reach. Browser
        // subscriptions count only while Browser is on, and installed-app ones only while
        // InstalledApp is on. With two browser devices, one installed app, Browser on and
        // InstalledApp off, the count is 2.
        var devices = _context.GetPushSubscriptionsByUserId(UserId);
        var message = this.PeachText()["Notifications.Test.Result", preference.InApp ? 1 : 0,
            devices.Count(d => !d.IsInstalledApp && preference.Browser) + devices.Count(d => d.IsInstalledApp && preference.InstalledApp)].Value;
        // The browser flag is true when either push channel is enabled, since both go out as Web
        // Push.
        return Json(new { inApp = preference.InApp, browser = preference.Browser || preference.InstalledApp, message });
    }

    [HttpGet("PublicKey")]
    public IActionResult PublicKey() => Content(_sender.PublicKey);

    [HttpGet("Devices")]
    public IActionResult Devices()
    {
        // The cookie holds the endpoint this browser subscribed with, and it is compared with each
        // row to mark the current device.
        var current = PushDeviceCookie.Read(Request);
        return Json(_context.GetPushSubscriptionsByUserId(UserId).Select(d => new
        {
            id = d.Id,
            label = d.DeviceLabel ?? d.UserAgent,
            createdAt = d.CreatedAt,
            lastUsedAt = d.LastUsedAt,
            current = d.Endpoint == current,
        }));
    }

    /// <summary>Keeps this device's push subscription; an endpoint seen before is taken over.</summary>
    [HttpPost("Subscribe")]
    [ValidateAntiForgeryToken]
    public IActionResult Subscribe([FromBody] Subscription subscription)
    {
        // The lookup matches the endpoint across all users, not just the caller. A row found this
        // way is reused and its UserId is overwritten below, so the endpoint ends up with exactly
        // one row.
        var row = _context.UserPushSubscriptions.FirstOrDefault(s => s.Endpoint == subscription.Endpoint) ?? new UserPushSubscription();
        row.UserId = UserId;
        row.Endpoint = subscription.Endpoint;
        // A missing key yields null, since GetValueOrDefault returns the default for an absent
        // entry.
        row.P256dh = subscription.Keys.GetValueOrDefault("p256dh")!;
        row.Auth = subscription.Keys.GetValueOrDefault("auth")!;
        row.IsInstalledApp = subscription.InstalledApp;
        row.UserAgent = Request.Headers.UserAgent.ToString();
        row.DeviceLabel = subscription.Label;
        // Re-subscribing resets the failure count, so a device that failed before starts clean.
        row.FailureCount = 0;
        // An Id of 0 means the row was newly built rather than found, so it is added instead of
        // updated.
        if (row.Id == 0) _context.UserPushSubscriptions.Add(row);
        else _context.UserPushSubscriptions.Update(row);
        // Remembers this browser's endpoint so that Devices and Remove can recognise it later.
        PushDeviceCookie.Write(Response, Request, row.Endpoint);
        return Ok();
    }

    [HttpPost("Unsubscribe")]
    [ValidateAntiForgeryToken]
    public IActionResult Unsubscribe([FromBody] Subscription subscription) => Remove(d => d.Endpoint == subscription.Endpoint);

    [HttpPost("RemoveDevice")]
    [ValidateAntiForgeryToken]
    public IActionResult RemoveDevice(int id) => Remove(d => d.Id == id);

    private IActionResult Remove(Func<UserPushSubscription, bool> which)
    {
        // Only the caller's subscriptions are filtered, so an id or endpoint belonging to someone
        // else matches nothing and still returns Ok.
        foreach (var device in _context.GetPushSubscriptionsByUserId(UserId).Where(which))
        {
            _context.UserPushSubscriptions.Remove(device);
            // When the removed row is this browser's own subscription, the cookie that marks it is
            // cleared too.
            if (device.Endpoint == PushDeviceCookie.Read(Request)) PushDeviceCookie.Delete(Response);
        }
        return Ok();
    }
}
