using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;

namespace Peach.Core.Localization;

/// <summary>
/// Implicit-default URLs: no language segment = default language; a prefix addresses the rest.
/// <c>/fr/products</c> → path <c>/products</c>, base <c>/fr</c>, UI culture fr. <see cref="Alternates"/> yields
/// hreflang links for every language; <c>x-default</c> = unprefixed.
/// </summary>
public static class UrlLanguage
{
    /// <summary>
    /// Stored in HttpContext.Items by whatever calls Strip; read back by Current and the URL
    /// culture provider.
    /// </summary>
    public const string ItemKey = "PeachUrlLanguage";

    public static string? Current(HttpContext context) => context.Items[ItemKey] as string;

    /// <summary>Prefix-addressable languages: supported minus the implicit default.</summary>
    public static IReadOnlyList<string> PrefixLanguages(PeachLocalizationOptions settings)
        => (settings.Languages ?? new List<string>())
            .Where(l => !string.IsNullOrWhiteSpace(l) && !string.Equals(l, settings.DefaultLanguage, StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>If the path starts with a /{lang} segment, fold it into PathBase and return the lang.</summary>
    public static string? Strip(HttpRequest request, IReadOnlyList<string> prefixLanguages)
    {
        // Prefixes are tried in list order and matched case-insensitively; the first match wins.
        var path = request.Path.Value ?? "";
        foreach (var lang in prefixLanguages)
        {
            var segment = "/" + lang;
            var isExactHome = path.Equals(segment, StringComparison.OrdinalIgnoreCase);
            // Requires a whole segment: "/fr" or "/fr/…" match, but "/french" does not.
            if (!isExactHome && !path.StartsWith(segment + "/", StringComparison.OrdinalIgnoreCase)) continue;

            // Moving the segment into PathBase keeps routing on the unprefixed path while
            // generated links keep the prefix.
            request.PathBase = request.PathBase.Add(new PathString(segment));
            // "/fr/products" becomes PathBase "/fr" and Path "/products"; a bare "/fr" becomes
            // "/".
            request.Path = isExactHome ? new PathString("/") : new PathString(path.Substring(segment.Length));
            return lang;
        }

        return null;
    }

    /// <summary>
    /// hreflang alternates for a page: one link per supported language at the same
    /// normalized path, plus x-default (the unprefixed URL).
    /// </summary>
    public static IReadOnlyList<(string Language, string Url)> Alternates(HttpContext context, PeachLocalizationOptions settings)
    {
        var request = context.Request;
        var current = Current(context);

        // Un-fold the PathBase we appended for the current language.
        var basePath = request.PathBase.Value ?? "";
        // Removes only the trailing "/{current}" added by Strip, e.g. base "/app/fr" becomes
        // "/app".
        if (current != null && basePath.EndsWith("/" + current, StringComparison.OrdinalIgnoreCase))
            basePath = basePath.Substring(0, basePath.Length - current.Length - 1);

        // Path is already unprefixed, so inserting "/{language}" rebuilds the same page in each
        // language with query kept.
        string Url(string? language) => $"{request.Scheme}://{request.Host}{basePath}{(language == null ? "" : "/" + language)}{request.Path}{request.QueryString}";

        // The default language and x-default share the same unprefixed URL.
        var list = new List<(string, string)> { (settings.DefaultLanguage, Url(null)) };
        list.AddRange(PrefixLanguages(settings).Select(l => (l, Url(l))));
        list.Add(("x-default", Url(null)));
        return list;
    }
}
