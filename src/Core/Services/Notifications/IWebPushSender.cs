using Peach.Core.DatabaseContext;
using System.Threading;
using System.Threading.Tasks;

namespace Peach.Core.Services.Notifications
{
    /// <summary>
    /// Delivers a payload to a browser push endpoint.
    /// </summary>
    public interface IWebPushSender
    {
        bool IsConfigured { get; }

        /// <summary>
        /// The public half of the VAPID key pair, for the browser's PushManager.subscribe call.
        /// </summary>
        string PublicKey { get; }

        Task<WebPushResult> SendAsync(UserPushSubscription subscription, string payloadJson, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Expired is kept apart from Failed, so callers can treat a subscription that no longer exists
    /// differently from a send that failed.
    /// </summary>
    public enum WebPushResult
    {
        Delivered = 0,
        Expired = 1,
        Failed = 2,
        NotConfigured = 3
    }
}
