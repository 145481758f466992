using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;

namespace Peach.Core.Localization;

/// <summary>
/// Reads the language that <see cref="UrlLanguage.Strip"/> folded out of the path. Must run
/// before the cookie provider: when a URL says fr while the cookie says English, the URL wins.
/// </summary>
public class UrlLanguageCultureProvider : RequestCultureProvider
{
    public override Task<ProviderCultureResult?> DetermineProviderCultureResult(HttpContext httpContext)
    {
        // Null when no prefix was stripped, so the claim, cookie or header providers decide
        // instead.
        var lang = UrlLanguage.Current(httpContext);
        return Task.FromResult(lang == null ? null : new ProviderCultureResult(lang));
    }
}
