/*
 * Gates requests from users whose principal carries the must-enrol marker, when
 * Security:EnforceStrongCredential is true. Unenforced users and allowed paths go to the next
 * middleware; other browser page loads redirect to the setup page, and everything else gets a 403
 * with a short message.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Peach.Core.Auth;

/// <summary>
/// Confines an enforced user to the passkey or authenticator enrolment
/// journey until they hold a strong credential. The option is off by
/// default.
/// </summary>
public class StrongCredentialMiddleware
{
	private readonly RequestDelegate _next;
	private readonly bool _enabled;

	private const string SetupPath = "/Account/SecuritySetup";

	private static readonly string[] AllowedPrefixes =
	{
		SetupPath,
		"/Account/EnableAuthenticator",
		"/Account/ShowRecoveryCodes",
		"/Account/Passkey",
		"/Account/Logout",
		"/Account/Login",
		"/Account/AccessDenied",
		"/_content/",
		"/lib/",
		"/css/",
		"/js/",
	};

	public StrongCredentialMiddleware(RequestDelegate next, IConfiguration configuration)
	{
		_next = next;
		// A missing setting reads as false, so enforcement stays off unless configured.
		_enabled = configuration.GetValue<bool>("Security:EnforceStrongCredential");
	}

	/// <summary>
	/// This is a prefix match that ignores case, so "/account/passkey/register" passes; a null path
	/// is treated as empty and matches nothing.
	/// </summary>
	public static bool IsAllowed(string? path)
		=> AllowedPrefixes.Any(p =>
			(path ?? string.Empty).StartsWith(p, StringComparison.OrdinalIgnoreCase));

	public async Task InvokeAsync(HttpContext context)
	{
		if (!_enabled || !StrongCredentialPolicy.MustEnrol(context.User))
		{
			await _next(context);
			return;
		}

		if (IsAllowed(context.Request.Path.Value))
		{
			await _next(context);
			return;
		}

		// Only a GET whose Accept header mentions text/html is redirected, so other calls get the
		// readable 403 instead.
		if (HttpMethods.IsGet(context.Request.Method)
			&& context.Request.Headers.Accept.ToString().Contains(
				"text/html", StringComparison.OrdinalIgnoreCase))
		{
			context.Response.Redirect(SetupPath);
			return;
		}

		context.Response.StatusCode = StatusCodes.Status403Forbidden;
		await context.Response.WriteAsync(
			"Your account must be secured with a passkey or an authenticator app before you can continue.");
	}
}
