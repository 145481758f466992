using Peach.Core.Hubs;
using Peach.Core.Models.Notifications;
using Peach.Core.Notifications;
using System.Threading;
using System.Threading.Tasks;

namespace Peach.Core.Interfaces
{
    /// <summary>
    /// A delivery channel for notifications, eg in-app, installed app, desktop.
    /// </summary>
    public interface INotificationChannel
    {
        /// <summary>
        /// The channel this implementation delivers on. Category defaults are set separately for
        /// in-app, browser and installed-app delivery.
        /// </summary>
        NotificationChannel Channel { get; }

        /// <summary>
        /// Delivers a notification to a single user on this channel.
        /// </summary>
        Task SendAsync(NotificationMessage message, NotificationViewModel view, int userId, CancellationToken cancellationToken = default);
    }
}
