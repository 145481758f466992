/*
 * Fans a notification out to each distinct recipient. It looks up the recipient's preference for
 * the message category and stores a Notification row. It then hands a view model built from that
 * row to each channel whose flag is on in the preference. The string overload wraps its arguments
 * as a General message aimed at one user, or at every user id in the Users table when none is
 * given.
 */
using Peach.Core.DatabaseContext;
using Peach.Core.Interfaces;
using Peach.Core.Models.Notifications;
using Peach.Core.Notifications;

namespace Peach.Core.Services.Notifications;

/// <summary>
/// Stores each recipient's notification and delivers it on every channel the recipient's
/// preferences for its category allow.
/// </summary>
public class NotificationService : INotificationService
{
    private readonly IPeachCoreDBContext _context;
    private readonly NotificationPreferenceService _preferences;
    private readonly IEnumerable<INotificationChannel> _channels;

    public NotificationService(IPeachCoreDBContext context, NotificationPreferenceService preferences, IEnumerable<INotificationChannel> channels)
    {
        _context = context;
        _preferences = preferences;
        _channels = channels;
    }

    public async Task SendAsync(NotificationMessage message, CancellationToken cancellationToken = default)
    {
        var key = NotificationCategoryKey.From(message.Category);
        foreach (var userId in message.UserIds.Distinct())
        {
            // With no saved preference for the category, a fallback with InApp set is used.
            var preference = _preferences.ForUser(userId).FirstOrDefault(p => p.Key == key)
                ?? new NotificationPreferenceItem { Key = key, InApp = true };
            var row = _context.Notifications.Add(new Notification
            {
                UserId = userId,
                Category = key,
                Title = message.Title,
                Message = message.Message,
                Icon = message.Icon ?? preference.Icon,
                TargetUrl = message.TargetUrl,
            });
            // Id comes from the stored row, so channels receive the row's id.
            var view = new NotificationViewModel { Id = row.Id, Title = row.Title, Message = row.Message, Icon = row.Icon, TargetUrl = row.TargetUrl, Category = key };
            foreach (var channel in _channels)
            {
                // Any channel other than InApp or Browser is governed by the InstalledApp flag.
                var allowed = channel.Channel switch
                {
                    NotificationChannel.InApp => preference.InApp,
                    NotificationChannel.Browser => preference.Browser,
                    _ => preference.InstalledApp,
                };
                if (allowed)
                {
                    // Channels run one after another, so an exception from one stops the remaining
                    // channels and recipients.
                    await channel.SendAsync(message, view, userId, cancellationToken);
                }
            }
        }
    }

    /// <summary>Sends to the given user, or to every user when none is given, as Core.General.</summary>
    public Task SendAsync(string title, string message, string type = "info", string icon = "fa-bell", string userId = null, string href = null)
        => SendAsync(new NotificationMessage
        {
            Category = CoreNotificationCategories.General,
            Title = title,
            Message = message,
            Icon = icon,
            TargetUrl = href,
            UserIds = userId == null ? _context.Users.Select(u => u.ID).ToList() : new List<int> { int.Parse(userId) },
        });
}
