using System.Threading.Tasks;
using Peach.Core.Models.Auth;

namespace Peach.Core.Services;

/// <summary>
/// Interface for external messaging services.
/// This interface allows different messaging providers to be implemented.
/// </summary>
public interface IExternalMessagingService
{
    /// <summary>
    /// Unique name identifier for this messaging service
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Sends a message to the specified recipient
    /// </summary>
    /// <param name="user">The recipient user</param>
    /// <param name="message">The message content to send</param>
    /// <returns>True if message was sent successfully, otherwise false</returns>
    Task<bool> SendMessageAsync(ApplicationUser user, string message);

    /// <summary>
    /// Sends an authentication token to the user; returns true on success, in line with
    /// SendMessageAsync.
    /// </summary>
    Task<bool> SendAuthAsync(ApplicationUser user, string token);

    /// <summary>
    /// Sends an auth-related notification for a newly created account
    /// </summary>
    /// <param name="user">The newly created user</param>
    /// <param name="password">The plain text password to send to the user</param>
    /// <param name="url">The URL for the new account to send to the user</param>
    /// <returns>True if notification was handled successfully (or has no work to do), otherwise false</returns>
    Task<bool> SendAccountCreatedAsync(ApplicationUser user, string password, string url);
}
