/*
 * Runs first-time installation. Both actions first ask the enrollment service whether the system
 * is installed and send the browser home if it is, so the form stays usable only once. The post
 * checks the form and the administrator's password against Identity's password validators. Only
 * then does it call the enrollment service to create the company, its first site and the
 * administrator, and it sends the browser to the sign-in page afterwards.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Peach.Core.Models;
using Peach.Core.Models.Auth;
using Peach.Core.Services;

namespace Peach.Core.Controllers
{
    /// <summary>
    /// First-run setup: the company, its first site and the administrator. Open only while the
    /// system is not installed.
    /// </summary>
    public class InstallController : Controller
    {
        private readonly SystemEnrollmentService _enrollment;
        private readonly UserManager<ApplicationUser> _userManager;

        public InstallController(SystemEnrollmentService enrollment, UserManager<ApplicationUser> userManager)
        {
            _enrollment = enrollment;
            _userManager = userManager;
        }

        [HttpGet]
        public IActionResult Index()
        {
            if (_enrollment.IsSystemInstalled()) return Redirect("~/");
            return View(new InstallViewModel());
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Index(InstallViewModel model)
        {
            if (_enrollment.IsSystemInstalled()) return Redirect("~/");
            if (ModelState.IsValid)
            {
                // The password is checked before anything is written, so a refused one leaves no rows.
                foreach (var validator in _userManager.PasswordValidators)
                {
                    // No user exists yet, so the validators get a null user and judge the password
                    // alone. Each error is shown against the password field.
                    var result = await validator.ValidateAsync(_userManager, null!, model.Password);
                    foreach (var error in result.Errors)
                    {
                        ModelState.AddModelError(nameof(model.Password), error.Description);
                    }
                }
            }
            if (!ModelState.IsValid) return View(model);

            try
            {
                await _enrollment.SetupSystemAsync(model.CompanyName, model.PhoneNumber, model.AdminEmail, model.Password);
            }
            catch (Exception ex)
            {
                // Any failure during setup is shown as a page-level error, and the form keeps what
                // was entered.
                ModelState.AddModelError(string.Empty, ex.Message);
                return View(model);
            }
            // The new administrator signs in normally, since setup does not sign anyone in.
            return Redirect("~/Account/Login");
        }
    }
}
