using Microsoft.AspNetCore.Http;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Services.Notifications;

/// <summary>
/// Reads the push endpoint of the current device, stored in a long-lived cookie.
/// </summary>
public static class PushDeviceCookie
{
    public const string Name = "peach_push_device";

    /// <summary>
    /// Returns null when the device never registered or the cookie was cleared.
    /// </summary>
    public static string? Read(HttpRequest request) => request.Cookies[Name];

    /// <summary>
    /// Stores the push endpoint of the current device.
    /// </summary>
    public static void Write(HttpResponse response, HttpRequest request, string endpoint)
    {
        // The cookie holds the raw endpoint, so readers must treat it as the device's identity,
        // not as proof of ownership.
        response.Cookies.Append(Name, endpoint, new CookieOptions
        {
            Expires        = DateTimeOffset.UtcNow.AddYears(1),
            HttpOnly       = true,
            IsEssential    = true,
            Secure         = request.IsHttps,
            SameSite       = SameSiteMode.Lax,
        });
    }

    /// <summary>
    /// Clears the current device association.
    /// </summary>
    public static void Delete(HttpResponse response) => response.Cookies.Delete(Name);
}
