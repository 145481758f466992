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
    public class AccountController : Controller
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

            var user = await _userManager.FindByEmailAsync(model.Email);
            // PasswordSignInAsync with the user writes the last-login date on success.
            var result = user == null
                ? Microsoft.AspNetCore.Identity.SignInResult.Failed
                : await _signInManager.PasswordSignInAsync(user, model.Password, isPersistent: false, lockoutOnFailure: false);
            if (!result.Succeeded)
            {
                ModelState.AddModelError(string.Empty, this.PeachText()["Account.Login.Invalid"]);
                return View(model);
            }

            // The login audit report reads these rows.
            _logger.Log("Login", $"{user!.UserName} logged in successfully.", user.UserID, user.CompanyID);
            return Url.IsLocalUrl(model.ReturnUrl) ? Redirect(model.ReturnUrl) : RedirectToAction("Index", "Home");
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
