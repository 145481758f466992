using System.Globalization;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;

namespace Peach.Core.Localization;

/// <summary>
/// Configures ASP.NET's <see cref="RequestLocalizationOptions"/> from the host's
/// <c>Localization</c> settings: the supported UI cultures, the pinned formatting
/// culture, and the culture providers (URL segment, profile claim, cookie, header).
/// </summary>
public static class PeachLocalization
{
    public static void Configure(RequestLocalizationOptions options, PeachLocalizationOptions settings)
    {
        var formatting = PeachCulture.CreateFormattingCulture(settings.FormattingCulture);
        // DefaultLanguage is appended so it is always a supported UI culture, even when Languages
        // omits it; blanks are dropped and case-variant duplicates collapse to the first spelling.
        var uiCultures = (settings.Languages ?? new List<string>())
            .Append(settings.DefaultLanguage)
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(l => new CultureInfo(l))
            .ToList();

        // Exactly one formatting culture is supported, so every request formats numbers and dates
        // the same way whatever language it gets.
        options.SupportedCultures = new List<CultureInfo> { formatting };
        options.SupportedUICultures = uiCultures;
        // The default request culture reuses the pinned instance; "en" is used when
        // DefaultLanguage is null.
        options.DefaultRequestCulture = new RequestCulture(formatting, new CultureInfo(settings.DefaultLanguage ?? "en"));

        // Provider order: URL, profile claim, cookie, header.
        options.FallBackToParentCultures = false;
        // Lets a requested "fr-CA" resolve to a supported "fr" UI culture, while formatting never
        // falls back to a parent.
        options.FallBackToParentUICultures = true;

        // Every provider keeps the UI culture it finds but reports the pinned formatting culture.
        options.RequestCultureProviders = new List<IRequestCultureProvider>
        {
            new UrlLanguageCultureProvider(),
            new UserLanguageCultureProvider(),
            new CookieRequestCultureProvider(),
            new AcceptLanguageHeaderRequestCultureProvider()
        }.Select(p => (IRequestCultureProvider)new PinnedFormattingCultureProvider(p, formatting.Name))
            .ToList();
    }
}
