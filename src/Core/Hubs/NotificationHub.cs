using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;

namespace Peach.Core.Hubs
{
    /// <summary>
    /// In-app notifications. SignalR knows a connection's user by the name-identifier claim, the
    /// user's ID, which SignalRNotificationChannel addresses.
    /// </summary>
    [Authorize]
    public class NotificationHub : Hub<INotificationClient>
    {
    }
}
