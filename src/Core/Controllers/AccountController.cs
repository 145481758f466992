/*
 * Handles password and external sign-in, linking and unlinking external logins, and sign-out,
 * using ASP.NET Core Identity. Password and external sign-in both branch the same way: a
 * second-factor requirement goes to LoginWith2fa, a failure shows a generic error, and success
 * goes to SignedIn. SignedIn writes the login log row and picks a redirect that never leaves the
 * site. Linking runs a provider challenge bound to the current user, and the matching callback
 * adds the login and reports the outcome through TempData to the ExternalLogins page.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Peach.Core.Auth;
using Peach.Core.Localization;
using Peach.Core.Models.Auth;
using Peach.Core.Services;

namespace Peach.Core.Controllers
{
    /// <summary>
    /// Sign-in with e-mail and password, sign-out, and the page a refused request lands on.
    /// </summary>
    public partial class AccountController : Controller
    {
        private readonly AppSignInManager _signInManager;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly ILoggerService _logger;

        public AccountController(AppSignInManager signInManager, UserManager<ApplicationUser> userManager, ILoggerService logger)
        {
            _signInManager = signInManager;
            _userManager = userManager;
            _logger = logger;
        }

        [HttpGet]
        [AllowAnonymous]
        public IActionResult Login(string? returnUrl = null) => View(new LoginViewModel { ReturnUrl = returnUrl });

        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Login(LoginViewModel model)
        {
            if (!ModelState.IsValid) return View(model);

            // An unknown e-mail gets the same Failed result as a wrong password, so the page never
            // reveals which one was wrong.
            var user = await _userManager.FindByEmailAsync(model.Email);
            // PasswordSignInAsync with the user writes the last-login date on success.
            var result = user == null
                ? Microsoft.AspNetCore.Identity.SignInResult.Failed
                : await _signInManager.PasswordSignInAsync(user, model.Password, isPersistent: false, lockoutOnFailure: false);
            // The password was correct but a second factor is owed. Identity has kept the pending
            // user for LoginWith2fa to pick up.
            if (result.RequiresTwoFactor)
            {
                return RedirectToAction(nameof(LoginWith2fa), new { model.ReturnUrl });
            }
            if (!result.Succeeded)
            {
                ModelState.AddModelError(string.Empty, this.PeachText()["Account.Login.Invalid"]);
                return View(model);
            }

            // This is reached only on success, which needs a found user, so the null-forgiving
            // operator is sound here.
            return SignedIn(user!, model.ReturnUrl);
        }

        /// <summary>
        /// Every successful sign-in path ends here, so each one is logged once.
        /// </summary>
        private IActionResult SignedIn(ApplicationUser user, string? returnUrl)
        {
            // The login audit report reads these rows.
            _logger.Log("Login", $"{user.UserName} logged in successfully.", user.UserID, user.CompanyID);
            // IsLocalUrl rejects null and off-site addresses, and those fall back to the home
            // page.
            return Url.IsLocalUrl(returnUrl) ? Redirect(returnUrl) : RedirectToAction("Index", "Home");
        }

        /// <summary>Sends the browser to a single sign-on provider.</summary>
        [HttpPost]
        [AllowAnonymous]
        [ValidateAntiForgeryToken]
        public IActionResult ExternalLogin(string provider, string? returnUrl = null) =>
            Challenge(_signInManager.ConfigureExternalAuthenticationProperties(provider, Url.Action(nameof(ExternalLoginCallback), new { returnUrl })), provider);

        /// <summary>Signs in the user the provider's login is linked to.</summary>
        [HttpGet]
        [AllowAnonymous]
        public async Task<IActionResult> ExternalLoginCallback(string? returnUrl = null)
        {
            // This is null when no external sign-in cookie is present, for example when the
            // callback is opened directly.
            var info = await _signInManager.GetExternalLoginInfoAsync();
            var result = info == null
                ? Microsoft.AspNetCore.Identity.SignInResult.Failed
                : await _signInManager.ExternalLoginSignInAsync(info.LoginProvider, info.ProviderKey, isPersistent: false, bypassTwoFactor: false);
            // The temporary external cookie is cleared whatever the outcome, so a retry needs a
            // fresh provider challenge.
            await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme);
            if (result.RequiresTwoFactor)
            {
                return RedirectToAction(nameof(LoginWith2fa), new { returnUrl });
            }
            if (!result.Succeeded)
            {
                // An external login with no linked account is refused here, and no user is
                // created.
                ModelState.AddModelError(string.Empty, this.PeachText()["Account.External.NotLinked"]);
                return View(nameof(Login), new LoginViewModel { ReturnUrl = returnUrl });
            }
            // Success implies the login is linked, so the lookup by provider and key finds the
            // user.
            return SignedIn((await _userManager.FindByLoginAsync(info!.LoginProvider, info.ProviderKey))!, returnUrl);
        }

        /// <summary>The signed-in user's linked sign-on providers, and those that may be linked.</summary>
        [HttpGet]
        [Authorize]
        public async Task<IActionResult> ExternalLogins()
        {
            var user = await _userManager.GetUserAsync(User);
            var linked = await _userManager.GetLoginsAsync(user!);
            return View(new ExternalLoginsViewModel
            {
                Linked = linked.ToList(),
                Available = (await _signInManager.GetExternalAuthenticationSchemesAsync()).Where(s => linked.All(l => l.LoginProvider != s.Name)).ToList(),
                Message = TempData["Message"] as string,
            });
        }

        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> LinkLogin(string provider)
        {
            // Clears any leftover external cookie before a new challenge.
            await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme);
            // The user id is carried through the challenge. LinkLoginCallback passes the same id
            // back, so the external login can only be attached to the account that started the
            // link.
            var properties = _signInManager.ConfigureExternalAuthenticationProperties(provider, Url.Action(nameof(LinkLoginCallback)), _userManager.GetUserId(User));
            return Challenge(properties, provider);
        }

        [HttpGet]
        [Authorize]
        public async Task<IActionResult> LinkLoginCallback()
        {
            var user = await _userManager.GetUserAsync(User);
            var info = await _signInManager.GetExternalLoginInfoAsync(user!.Id);
            var result = info == null ? IdentityResult.Failed() : await _userManager.AddLoginAsync(user, info);
            await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme);
            // The message survives the redirect and is shown once by ExternalLogins.
            TempData["Message"] = this.PeachText()[result.Succeeded ? "Account.External.Linked" : "Account.External.LinkFailed"].Value;
            return RedirectToAction(nameof(ExternalLogins));
        }

        [HttpPost]
        [Authorize]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> RemoveLogin(string loginProvider, string providerKey)
        {
            var user = await _userManager.GetUserAsync(User);
            await _userManager.RemoveLoginAsync(user!, loginProvider, providerKey);
            // Refreshes the cookie after the change to the user's logins.
            await _signInManager.RefreshSignInAsync(user!);
            TempData["Message"] = this.PeachText()["Account.External.Removed"].Value;
            return RedirectToAction(nameof(ExternalLogins));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Logout()
        {
            await _signInManager.SignOutAsync();
            return RedirectToAction(nameof(Login));
        }

        [HttpGet]
        [AllowAnonymous]
        public IActionResult AccessDenied() => View();
    }
}
