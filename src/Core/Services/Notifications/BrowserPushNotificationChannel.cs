/*
 * Narrows the shared push channel base to ordinary browser subscriptions. It passes every
 * dependency straight to the base class and adds only its channel identity and a filter for which
 * subscriptions it claims.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Peach.Core.DatabaseContext;
using Peach.Core.Notifications;

namespace Peach.Core.Services.Notifications
{
    /// Channel that delivers to a user's regular browser push endpoints
    /// (i.e. every subscription except installed apps).
    public class BrowserPushNotificationChannel : PushNotificationChannelBase
    {
        public BrowserPushNotificationChannel(
            IPeachCoreDBContext context,
            IWebPushSender sender,
            IOptions<WebPushOptions> options,
            ILogger<BrowserPushNotificationChannel> logger)
            : base(context, sender, options, logger)
        {
        }

        public override NotificationChannel Channel => NotificationChannel.Browser;

        /// <summary>
        /// A subscription flagged IsInstalledApp is declined here, so this channel leaves those
        /// subscriptions alone.
        /// </summary>
        protected override bool Claims(UserPushSubscription subscription) => !subscription.IsInstalledApp;
    }
}
