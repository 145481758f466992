/*
 * Declares three asynchronous client calls, each returning a Task: deliver one notification,
 * update a count, and report a service status change.
 */
using System.Threading.Tasks;
using Peach.Core.Models.Notifications;

namespace Peach.Core.Hubs
{
    public interface INotificationClient
    {
        Task ReceiveNotification(NotificationViewModel notification);
        Task UpdateNotificationCount(int count);
        Task ServiceStatusChanged(ServiceStatusMessage message);
    }
}
