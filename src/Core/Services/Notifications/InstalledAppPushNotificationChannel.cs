/*
 * Narrows the shared Web Push delivery so that, of a user's stored push subscriptions, only
 * installed-app ones receive the push. Payload building, sending and pruning all stay in the base
 * class.
 */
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
/// Delivers Web Push to subscriptions registered by the installed app.
/// </summary>
public class InstalledAppPushNotificationChannel : PushNotificationChannelBase
{
    public InstalledAppPushNotificationChannel(IPeachCoreDBContext context, IWebPushSender sender, IOptions<WebPushOptions> options, ILogger<InstalledAppPushNotificationChannel> logger)
        : base(context, sender, options, logger)
    {
    }

    public override NotificationChannel Channel => NotificationChannel.InstalledApp;

    /// <summary>
    /// Subscriptions whose IsInstalledApp is false are skipped by this channel.
    /// </summary>
    protected override bool Claims(UserPushSubscription subscription) => subscription.IsInstalledApp;
}
