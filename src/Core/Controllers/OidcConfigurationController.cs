/*
 * Lists, creates, edits and deletes the OIDC provider configurations held in the database context.
 * Index shows every stored configuration, while Create and Edit both render the shared
 * "CreateEdit" form. Save treats an Id of 0 as a new provider and any other Id as an edit of the
 * stored row. Save and Delete are anti-forgery POST actions that, on success, put a localized
 * message in TempData and redirect to Index.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Peach.Core.DatabaseContext;
using Peach.Core.Auth;
using Peach.Core.Helpers;

using Peach.Core.Localization;

using Peach.Core.Services;

namespace Peach.Core.Controllers
{
    /// <summary>
    /// The class-level permission covers every action; the actions that change data add their own
    /// permission attributes on top.
    /// </summary>
    [HasPermission(AuthPermissions.ViewSSO)]
    public class OidcConfigurationController : Controller
    {
        private readonly IPeachCoreDBContext _context;
        private readonly ILoggerService _logger;
        public OidcConfigurationController(IPeachCoreDBContext context, ILoggerService logger)
        {
            _context = context;
            _logger = logger;
        }
        public IActionResult Index()
        {
            var list = _context.OidcProviderConfigs.ToList();
            return View(list);
        }
        [HttpGet]
        [HasPermission(AuthPermissions.AddSSO)]
        public IActionResult Create()
        {
            // The blank form starts with IsActive true and ProviderType "Azure"; Id stays 0, so
            // Save handles the post as a create.
            return View("CreateEdit", new OidcProviderConfig { IsActive = true, ProviderType = "Azure" });
        }
        [HttpGet]
        [HasPermission(AuthPermissions.EditSSO)]
        public IActionResult Edit(int id)
        {
            var config = _context.OidcProviderConfigs.FirstOrDefault(x => x.Id == id);
            // An unknown id returns 404 instead of showing an empty form.
            if (config == null)
            {
                return NotFound();
            }
            return View("CreateEdit", config);
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [HasPermission(AuthPermissions.AddSSO, AuthPermissions.EditSSO)]
        public IActionResult Save(OidcProviderConfig model)
        {
            // The attribute admits either permission, so this narrows it to the one the operation
            // needs: Id 0 requires AddSSO and any other Id requires EditSSO, matched against a
            // "Permission" claim whose value is the enum's description.
            var perm = model.Id == 0 ? AuthPermissions.AddSSO : AuthPermissions.EditSSO;
            if (!User.HasClaim("Permission", perm.GetDescription()))
            {
                return Forbid();
            }
            if (model.Id == 0)
            {
                _logger.Information("initiated creation of new OIDC provider '" + model.SchemeName + "'.");
            }
            else
            {
                _logger.Information($"initiated editing of OIDC provider '{model.SchemeName}' (ID: {model.Id}).");
            }
            // Clearing drops the model binder's errors, so only the checks below decide whether
            // the form is valid.
            ModelState.Clear();
            if (string.IsNullOrWhiteSpace(model.SchemeName))
            {
                ModelState.AddModelError("SchemeName", this.PeachText()["OidcConfiguration.SchemeRequired"]);
            }
            if (string.IsNullOrWhiteSpace(model.ClientId))
            {
                ModelState.AddModelError("ClientId", this.PeachText()["OidcConfiguration.ClientIdRequired"]);
            }
            // Another provider's scheme name is refused on create and on edit alike.
            if (_context.OidcProviderConfigs.Any(x => x.SchemeName == model.SchemeName && x.Id != model.Id))
            {
                ModelState.AddModelError("SchemeName", this.PeachText()["OidcConfiguration.SchemeInUse"]);
            }
            if (!ModelState.IsValid)
            {
                // Shows the form again with the posted values and the collected errors; nothing is
                // added or changed.
                return View("CreateEdit", model);
            }
            if (model.Id == 0)
            {
                _context.OidcProviderConfigs.Add(model);
                _logger.Information("OIDC provider '" + model.SchemeName + "' created successfully.");
            }
            else
            {
                // An edit loads the stored entity and copies each editable field onto it instead
                // of attaching the posted object. An Id with no matching row skips the update but
                // still reaches the success message and redirect.
                var entity = _context.OidcProviderConfigs.FirstOrDefault(x => x.Id == model.Id);
                if (entity != null)
                {
                    entity.SchemeName = model.SchemeName;
                    entity.DisplayName = model.DisplayName;
                    entity.ProviderType = model.ProviderType;
                    entity.Authority = model.Authority;
                    entity.ClientId = model.ClientId;
                    entity.ClientSecret = model.ClientSecret;
                    entity.CallbackPath = model.CallbackPath;
                    entity.IsActive = model.IsActive;
                    _context.OidcProviderConfigs.Update(entity);
                    _logger.Information($"OIDC provider '{model.SchemeName}' (ID: {model.Id}) updated successfully.");
                }
            }
            // TempData holds plain values, so the localized entry's string Value is stored, not
            // the entry itself.
            TempData["Success"] = this.PeachText()["OidcConfiguration.Saved"].Value;
            return RedirectToAction("Index");
        }
        [HttpPost]
        [ValidateAntiForgeryToken]
        [HasPermission(AuthPermissions.EditSSO)]
        public IActionResult Delete(int id)
        {
            var config = _context.OidcProviderConfigs.FirstOrDefault(x => x.Id == id);
            // An unknown id does nothing, sets no message and still redirects.
            if (config != null)
            {
                _logger.Information($"initiated deletion of OIDC provider '{config.SchemeName}' (ID: {id}).");
                _context.OidcProviderConfigs.Remove(config);
                _logger.Information($"OIDC provider '{config.SchemeName}' (ID: {id}) deleted successfully.");
                TempData["Success"] = this.PeachText()["OidcConfiguration.Deleted"].Value;
            }
            return RedirectToAction("Index");
        }
    }
}
