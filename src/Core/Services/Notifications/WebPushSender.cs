/*
 * Delivers one encrypted push message to a stored browser subscription and reports the outcome as
 * a result value rather than as an exception.
 */
using System.Net;
using Lib.Net.Http.WebPush;
using Lib.Net.Http.WebPush.Authentication;
using Microsoft.Extensions.Options;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Services.Notifications;

/// <summary>
/// Sends Web Push messages (encrypted, VAPID-signed) with Lib.Net.Http.WebPush, using the WebPush
/// settings. A push service's 404 or 410 means the subscription is gone.
/// </summary>
public class WebPushSender : IWebPushSender
{
    private readonly WebPushOptions _options;
    private readonly PushServiceClient _client;

    public WebPushSender(IOptions<WebPushOptions> options, HttpClient httpClient)
    {
        _options = options.Value;
        _client = new PushServiceClient(httpClient);
        // Without settings the client has no VAPID authentication, and SendAsync returns before
        // using it.
        if (_options.IsConfigured)
        {
            _client.DefaultAuthentication = new VapidAuthentication(_options.PublicKey, _options.PrivateKey) { Subject = _options.Subject };
        }
    }

    public bool IsConfigured => _options.IsConfigured;

    /// <summary>
    /// Empty rather than null when unset.
    /// </summary>
    public string PublicKey => _options.PublicKey ?? string.Empty;

    public async Task<WebPushResult> SendAsync(UserPushSubscription subscription, string payloadJson, CancellationToken cancellationToken = default)
    {
        if (!IsConfigured) return WebPushResult.NotConfigured;
        // The library encrypts the payload with the subscription's P256DH and auth keys.
        var target = new PushSubscription { Endpoint = subscription.Endpoint };
        target.SetKey(PushEncryptionKeyName.P256DH, subscription.P256dh);
        target.SetKey(PushEncryptionKeyName.Auth, subscription.Auth);
        try
        {
            await _client.RequestPushMessageDeliveryAsync(target, new PushMessage(payloadJson), cancellationToken);
            return WebPushResult.Delivered;
        }
        catch (PushServiceClientException ex) when (ex.StatusCode is HttpStatusCode.Gone or HttpStatusCode.NotFound)
        {
            return WebPushResult.Expired;
        }
        catch (Exception ex) when (ex is PushServiceClientException or HttpRequestException)
        {
            return WebPushResult.Failed;
        }
    }
}
