/*
 * Reports a passkey operation's outcome: Fail sets Succeeded false and records an Error, while Ok
 * sets it true with an optional RedirectUrl.
 */
namespace Peach.Core.Models.Auth;

public class PasskeyResult
{
    public bool    Succeeded   { get; set; }
    public string? Error       { get; set; }
    public string? RedirectUrl { get; set; }

    public static PasskeyResult Fail(string error) => new() { Succeeded = false, Error = error };
    public static PasskeyResult Ok(string? redirectUrl = null) => new() { Succeeded = true, RedirectUrl = redirectUrl };
}
