/*
 * Wraps another culture provider and rewrites its answer, replacing the request culture with the
 * pinned formatting culture name while passing the UI cultures through unchanged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Primitives;

namespace Peach.Core.Localization;

/// <summary>
/// Keeps the language a provider decides (UI culture) while swapping in the pinned formatting
/// culture.
/// </summary>
public class PinnedFormattingCultureProvider : RequestCultureProvider
{
    private readonly IRequestCultureProvider _inner;
    private readonly string _formattingCulture;

    public PinnedFormattingCultureProvider(IRequestCultureProvider inner, string formattingCulture)
    {
        _inner = inner;
        _formattingCulture = formattingCulture;
    }

    public override async Task<ProviderCultureResult?> DetermineProviderCultureResult(HttpContext httpContext)
    {
        var result = await _inner.DetermineProviderCultureResult(httpContext);
        // A null result or one with no UI cultures yields null, so the next provider in the list
        // gets its turn.
        if (result == null || result.UICultures.Count == 0) return null;
        // For example, an inner answer of fr-FR/fr becomes en-ZA/fr when en-ZA is the pinned name.
        return new ProviderCultureResult(new List<StringSegment> { new StringSegment(_formattingCulture) }, result.UICultures);
    }
}
