using System.Collections.Generic;
using Peach.Core.DatabaseContext;

namespace Peach.Core.Interfaces;

/// <summary>
/// Interface for getting configured authentication providers
/// </summary>
public interface IAuthProviderService
{
    /// <summary>
    /// Gets all active and visible OIDC providers
    /// </summary>
    IEnumerable<OidcProviderConfig> GetActiveProviders();
}
