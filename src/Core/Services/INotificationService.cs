using Peach.Core.Models.Notifications;
using System.Threading;
using System.Threading.Tasks;

namespace Peach.Core.Services
{
    /// <summary>
    /// Service for dispatching a notification to the users who should receive it.
    /// </summary>
    public interface INotificationService
    {
        /// <summary>
        /// Sends a notification described by the message.
        /// </summary>
        Task SendAsync(NotificationMessage message, CancellationToken cancellationToken = default);

        /// <summary>
        /// Legacy overload taking a string based severity and FontAwesome icon. Prefer the
        /// <see cref="NotificationMessage"/> overload.
        /// </summary>
        [System.Obsolete("Use SendAsync(NotificationMessage) so the notification carries a category. This overload maps to Core.General.")]
        Task SendAsync(string title, string message, string type = "info", string icon = "fa-bell", string userId = null, string href = null);
    }
}
