using Microsoft.Extensions.Localization;

namespace Peach.Core.Localization;

/// <summary>
/// Prefixed-key lookup helpers for texts declared in attributes, falling back to the given literal.
/// </summary>
public static class PeachTextExtensions
{
    /// <summary>Localize by exact key, falling back to the literal.</summary>
    public static string OrDefault(this IStringLocalizer localizer, string key, string fallback)
    {
        // An empty key skips the lookup and returns the fallback unchanged.
        if (string.IsNullOrEmpty(key)) return fallback;
        var found = localizer[key];
        // A missing resource yields the literal rather than the key, so untranslated attribute
        // text still shows.
        return found.ResourceNotFound ? fallback : found.Value;
    }

    /// <summary>`[Permission(…, ShownBefore = …)]`.</summary>
    public static string Permission(this IStringLocalizer localizer, string permissionKey, string? shownBefore = null)
        => localizer.OrDefault("Permission." + permissionKey, shownBefore ?? permissionKey);

    /// <summary>`[PermissionWarning("permission", "message")]` — the permission key prefixes the lookup.</summary>
    public static string PermissionWarning(this IStringLocalizer localizer, string permissionKey, string message)
        => localizer.OrDefault("PermissionWarning." + permissionKey, message);

    /// <summary>`[PermissionGroup("Name")]`.</summary>
    public static string PermissionGroup(this IStringLocalizer localizer, string group)
        => localizer.OrDefault("PermissionGroup." + group, group);

    /// <summary>`[NotificationCategory("key", DisplayName = …, Description = …)]` — title.</summary>
    public static string NotificationCategory(this IStringLocalizer localizer, string categoryKey, string displayName)
        => localizer.OrDefault("NotificationCategory." + categoryKey, displayName);

    /// <summary>`[NotificationCategory("key", DisplayName = …, Description = …)]` — description (suffix convention).</summary>
    public static string NotificationCategoryDescription(this IStringLocalizer localizer, string categoryKey, string description)
        => localizer.OrDefault("NotificationCategory." + categoryKey + ".Description", description);

    /// <summary>`[Menu("Title")]`.</summary>
    public static string Menu(this IStringLocalizer localizer, string title)
        => localizer.OrDefault("Menu." + title, title);
}
