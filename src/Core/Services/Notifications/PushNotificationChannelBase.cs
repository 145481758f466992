/*
 * SendAsync returns early unless the sender is configured. It then loads the user's subscriptions,
 * keeps those the subclass's Claims accepts, builds one JSON payload and pushes it to each device
 * in turn. Each device's result changes its row: success resets failure tracking, expiry deletes
 * the row, and failure counts toward a limit from WebPushOptions. These changes are only staged on
 * the context, because this method never saves them.
 */
using Newtonsoft.Json;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Peach.Core.DatabaseContext;
using Peach.Core.Hubs;
using Peach.Core.Interfaces;
using Peach.Core.Models.Notifications;
using Peach.Core.Notifications;

namespace Peach.Core.Services.Notifications;

/// <summary>
/// Delivers a notification as a Web Push to the user's registered device subscriptions, filtered
/// to a single install kind (browser or installed app). Removes subscriptions the push service
/// reports gone (<see cref="WebPushResult.Expired"/>) and prunes consistently failing ones.
/// </summary>
public abstract class PushNotificationChannelBase : INotificationChannel
{
    private readonly IPeachCoreDBContext _context;
    private readonly IWebPushSender _sender;
    private readonly WebPushOptions _options;
    private readonly ILogger _logger;

    public abstract NotificationChannel Channel { get; }

    protected PushNotificationChannelBase(IPeachCoreDBContext context, IWebPushSender sender, IOptions<WebPushOptions> options, ILogger logger)
    {
        _context = context;
        _sender = sender;
        // Absent options fall back to a default-constructed WebPushOptions, so the prune limit is
        // always readable.
        _options = options?.Value ?? new WebPushOptions();
        _logger = logger;
    }

    /// <summary>Whether this device matches the kind this channel serves.</summary>
    protected abstract bool Claims(UserPushSubscription subscription);

    /// <inheritdoc />
    public async Task SendAsync(NotificationMessage message, NotificationViewModel view, int userId, CancellationToken cancellationToken = default)
    {
        // With no configured sender no push can go out, so the database is never queried.
        if (!_sender.IsConfigured)
        {
            return;
        }

        // The first ToList loads the user's rows, and Claims then filters them in memory as an
        // ordinary delegate.
        var devices = _context.UserPushSubscriptions
            .Where(s => s.UserId == userId)
            .ToList()
            .Where(Claims)
            .ToList();

        if (devices.Count == 0)
        {
            return;
        }

        // Everything the service worker needs to show the notification itself and react on click.
        var payload = JsonConvert.SerializeObject(new
        {
            id = view.Id,
            title = view.Title,
            message = view.Message,
            icon = view.Icon,
            url = view.TargetUrl,
            category = view.Category,
            tag = message.DedupeKey,
            test = message.IsTest,
            data = message.Data
        });

        foreach (var device in devices)
        {
            // Sends are awaited one at a time, so a slow push service delays the devices after it.
            var result = await _sender.SendAsync(device, payload, cancellationToken);
            switch (result)
            {
                case WebPushResult.Delivered:
                    // A healthy device that has been used before is left untouched. LastUsedAt is
                    // therefore set on first success or recovery, not on every delivery.
                    if (device.FailureCount != 0 || device.LastUsedAt is null)
                    {
                        device.FailureCount = 0;
                        device.LastUsedAt = DateTime.Now;
                        _context.UserPushSubscriptions.Update(device);
                    }
                    break;
                case WebPushResult.Expired:
                    _context.UserPushSubscriptions.Remove(device);
                    break;
                case WebPushResult.Failed:
                    // With a limit of 3, a device at 2 failures reaches 3 and is removed, while
                    // one at 1 becomes 2 and is updated. A success in between resets the count, so
                    // only consecutive failures prune.
                    device.FailureCount++;
                    if (device.FailureCount >= _options.MaxFailuresBeforePrune)
                    {
                        _logger.LogInformation("Pruning push subscription {Id} after {Count} consecutive failures", device.Id, device.FailureCount);
                        _context.UserPushSubscriptions.Remove(device);
                    }
                    else
                    {
                        _context.UserPushSubscriptions.Update(device);
                    }
                    break;
            }
        }
    }
}
