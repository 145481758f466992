/*
 * Sends in-app notifications in real time over SignalR. SendAsync pushes the view model to the
 * connections of the given user under the client method name "ReceiveNotification". Any exception
 * from the send is logged as a warning and swallowed, so a failed delivery never reaches the
 * caller.
 */
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Logging;
using Peach.Core.Hubs;
using Peach.Core.Interfaces;
using Peach.Core.Models.Notifications;
using Peach.Core.Notifications;

namespace Peach.Core.Services.Notifications
{
    public class SignalRNotificationChannel : INotificationChannel
    {
        private readonly IHubContext<NotificationHub> _hubContext;
        private readonly ILogger<SignalRNotificationChannel> _logger;

        public SignalRNotificationChannel(
            IHubContext<NotificationHub> hubContext,
            ILogger<SignalRNotificationChannel> logger)
        {
            _hubContext = hubContext;
            _logger = logger;
        }

        public NotificationChannel Channel => NotificationChannel.InApp;

        public async Task SendAsync(
            NotificationMessage message,
            NotificationViewModel view,
            int userId,
            CancellationToken cancellationToken = default)
        {
            try
            {
                // The user is addressed by the decimal string of userId, which must match the
                // identifier SignalR's user ID provider reports. Only view is sent; message is not
                // used.
                await _hubContext.Clients.User(userId.ToString()).SendAsync("ReceiveNotification", view, cancellationToken);
            }
            catch (Exception ex)
            {
                // A cancelled send is also caught here, so it is logged like a failure.
                _logger.LogWarning(ex, "SignalR notification delivery failed for user {UserId}", userId);
            }
        }
    }
}
