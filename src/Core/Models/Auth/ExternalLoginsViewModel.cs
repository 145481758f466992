/*
 * Holds a user's linked external logins, the authentication schemes offered and an optional
 * message; both lists start empty, not null.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Identity;

namespace Peach.Core.Models.Auth;

public class ExternalLoginsViewModel
{
    public List<UserLoginInfo>         Linked    { get; set; } = new();
    public List<AuthenticationScheme>  Available { get; set; } = new();
    public string?                     Message   { get; set; }
}
