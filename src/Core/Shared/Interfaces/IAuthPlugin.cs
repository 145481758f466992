using System;

namespace Peach.Core.Shared.Interfaces;

/// <summary>
/// Interface for authentication plugins.
/// Plugins implementing this interface can register custom authentication providers.
/// </summary>
public interface IAuthPlugin
{
    /// <summary>
    /// Display name of the authentication provider.
    /// Used as the authentication scheme name.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Configures the authentication builder with the plugin's provider.
    /// </summary>
    /// <param name="builder">The authentication builder to configure</param>
    /// <param name="serviceProvider">Service provider for resolving dependencies</param>
    void Configure(Microsoft.AspNetCore.Authentication.AuthenticationBuilder builder,
                   IServiceProvider serviceProvider);
}
