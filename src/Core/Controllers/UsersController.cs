/*
 * Serves the user profile page. Any user of the caller's own company can be viewed. Only the
 * caller's own record can change its password, through a form post that redirects back to the same
 * page with the outcome in TempData, and its user name, through a background post answered with
 * JSON. After either change the sign-in cookie is refreshed so the session stays valid.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Peach.Core.Auth;
using Peach.Core.DatabaseContext;
using Peach.Core.Localization;
using Peach.Core.Models.Auth;
using Peach.Core.Services;

namespace Peach.Core.Controllers
{
    /// <summary>
    /// The profile page (the compiled /Views/Users/Details.cshtml): a user of the caller's company,
    /// and for one's own profile the background details update and the password form, which posts
    /// back to the page's own URL.
    /// </summary>
    [Authorize]
    public class UsersController : Controller
    {
        private readonly IPeachCoreDBContext _context;
        private readonly UserManager<ApplicationUser> _userManager;
        private readonly AppSignInManager _signInManager;
        private readonly ILoggerService _logger;

        public UsersController(IPeachCoreDBContext context, UserManager<ApplicationUser> userManager, AppSignInManager signInManager, ILoggerService logger)
        {
            _context = context;
            _userManager = userManager;
            _signInManager = signInManager;
            _logger = logger;
        }

        [HttpGet]
        public IActionResult Details(int id)
        {
            var user = _context.Users.Get(id);
            // A user from another company gets the same NotFound as a missing id, so ids from
            // other companies reveal nothing.
            if (user == null || user.CompanyID != User.CompanyID()) return NotFound();
            return View(user);
        }

        /// <summary>Changes the signed-in user's password; the outcome is shown on the page.</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Details(int id, string currentPassword, string newPassword, string confirmPassword)
        {
            var user = await _userManager.GetUserAsync(User);
            // The id in the URL must be the caller's own, so no one can change another user's
            // password.
            if (user == null || user.UserID != id) return Forbid();

            // A mismatch fails before the current password is checked. Null fields become empty
            // strings and are refused by Identity.
            var result = newPassword != confirmPassword
                ? IdentityResult.Failed(new IdentityError { Description = this.PeachText()["Users.ChangePassword.Mismatch"] })
                : await _userManager.ChangePasswordAsync(user, currentPassword ?? "", newPassword ?? "");
            if (result.Succeeded)
            {
                _logger.Information($"User '{user.UserName}' (ID: {id}) changed their password.");
                // Refreshing after the change keeps this session signed in once the user's
                // security stamp has changed.
                await _signInManager.RefreshSignInAsync(user);
                TempData["Success"] = this.PeachText()["Users.ChangePassword.Changed"].Value;
            }
            else
            {
                TempData["Error"] = string.Join(" ", result.Errors.Select(e => e.Description));
            }
            // Redirecting after the post means a reload does not resubmit the password form.
            return RedirectToAction(nameof(Details), new { id });
        }

        /// <summary>The details form of the profile page, posted in the background.</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateProfile(string name)
        {
            var user = await _userManager.GetUserAsync(User);
            if (user == null) return Json(new { success = false, message = this.PeachText()["Users.Common.UnexpectedError"].Value });

            // The "name" field sets the Identity user name. Identity's user name rules can refuse
            // it, for example when the name is taken.
            var result = await _userManager.SetUserNameAsync(user, name);
            if (result.Succeeded)
            {
                _logger.Information($"User '{name}' (ID: {user.UserID}) updated their profile.");
                await _signInManager.RefreshSignInAsync(user);
            }
            // On success the message is empty because there are no errors to join.
            return Json(new { success = result.Succeeded, message = string.Join(" ", result.Errors.Select(e => e.Description)) });
        }
    }
}
