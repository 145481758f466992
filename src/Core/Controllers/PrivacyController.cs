using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Peach.Core.Controllers
{
  /// <summary>
  /// Provides endpoints for privacy-related pages in the application.
  /// </summary>
  public class PrivacyController : Controller
  {
    /// <summary>
    /// Displays the privacy policy page.
    /// </summary>
    /// <returns>An <see cref="IActionResult"/> that renders the privacy view.</returns>
    public IActionResult Index()
    {
      // Unlike the admin controllers, this class has no permission attribute and passes no model
      // to its view.
      return View();
    }
  }
}
