/*
 * Lets users manage the user types of their own company: a DataTables listing, create, edit, and
 * the choice of permission keys each type grants. Every action limits records to the CompanyID of
 * the current user and returns NotFound for records of other companies. Granted permissions are
 * stored in AccessRight as a JSON array of keys. The permissions screen shows only permissions
 * whose claim condition the current user meets, and saving drops any other key.
 * PermissionService.InvalidateGroup is then called for the changed type.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Peach.Core.Auth;
using Peach.Core.DatabaseContext;
using Peach.Core.Localization;
using Peach.Core.Models;
using Peach.Core.Models.Auth;
using Peach.Core.Services;
using PeachEntityFramework.JQueryDataTables;
using System.Text.Json;


namespace Peach.Core.Controllers
{
    [Authorize]
    [HasPermission(CorePermissions.ViewUserTypes)]
    public class UserTypesController : Controller
    {
        private readonly IPeachCoreDBContext _context;
        private readonly ILoggerService _logger;
        /// <summary>
        /// The discovery service supplies the full list of known permissions, which both permission
        /// actions filter by the current user's claims.
        /// </summary>
        private readonly PermissionDiscoveryService _discoveryService;
        private readonly PermissionService _permissionService;
        public UserTypesController(IPeachCoreDBContext context, PermissionDiscoveryService discoveryService, PermissionService permissionService, ILoggerService logger)
        {
            _context = context;
            _discoveryService = discoveryService;
            _permissionService = permissionService;
            _logger = logger;
        }

        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public IActionResult ManagePermissions(int id)
        {
            var group = _context.UserTypes.Get(id);
            // A missing type and a type owned by another company give the same NotFound response.
            if (group == null || group.CompanyID != this.User.CompanyID()) return NotFound();
            var allAvailablePermissions = _discoveryService.GetAllPermissions();
            HashSet<string> existingPermissions = new HashSet<string>();
            if (!string.IsNullOrEmpty(group.AccessRight))
            {
                // JSON that cannot be read is swallowed, and the screen then shows every box
                // unchecked instead of failing. The same happens when the stored value is the JSON
                // literal null.
                try
                {
                    var saved = System.Text.Json.JsonSerializer.Deserialize<List<string>>(group.AccessRight);
                    if (saved != null) existingPermissions = new HashSet<string>(saved);
                }
                catch { }
            }
            // A permission with a ClaimExpression is offered only when the current user has a
            // claim with that key and exactly that value, and the POST action repeats this test.
            var flatList = allAvailablePermissions
                .Where(x => x.ClaimExpression is null || User.FindFirst(x.ClaimExpression!.Value.Key)?.Value == x.ClaimExpression.Value.Value)
                .Select(p =>
                {
                    
                    // For the key "Core.Users.ViewList", module is "Users", entity is "ViewList"
                    // and the regex gives the label "View List". A key without dots uses "General"
                    // and the permission's Name.
                    var parts = p.Key.Split('.');
                    string module = parts.Length >= 2 ? parts[1] : "General";
                    string entity = parts.Length >= 3 ? parts[2] : p.Name;
                    string actionLabel = System.Text.RegularExpressions.Regex.Replace(entity, @"(\B[A-Z])", " $1");
                    // The outer grouping uses the permission's Group, and the inner grouping uses
                    // the second key segment, stored here as EntityName.
                    return new
                    {
                        ModuleName = p.Group,
                        EntityName = module,
                        Checkbox = new PermissionCheckbox
                        {
                            Key = p.Key,
                            ActionLabel = actionLabel,
                            ParentKey = p.ParentKey,
                            IsSelected = existingPermissions.Contains(p.Key),
                            Warning = p.Warning
                        }
                    };
                })
                .ToList();

            // Within each entity, actions whose label contains "View" come first, because false
            // sorts before true, and the rest are sorted by label.
            var model = new GroupPermissionsViewModel
            {
                UserGroupId = group.ID,
                UserGroupName = group.Name,
                PermissionsByGroup = flatList
                    .GroupBy(x => x.ModuleName)
                    .ToDictionary(
                        moduleGroup => moduleGroup.Key, 
                        moduleGroup => moduleGroup
                            .GroupBy(x => x.EntityName) 
                            .Select(entityGroup => new PermissionEntity
                            {
                                EntityName = entityGroup.Key,
                                Actions = entityGroup
                                    .Select(x => x.Checkbox)
                                    .OrderBy(c => !c.ActionLabel.Contains("View"))
                                    .ThenBy(c => c.ActionLabel)
                                    .ToList()
                            })
                            .OrderBy(e => e.EntityName)
                            .ToList()
                        )
            };
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public IActionResult ManagePermissions(int userGroupId, List<string> selectedKeys)
        {
            var group = _context.UserTypes.Get(userGroupId);

            if (group == null || group.CompanyID != this.User.CompanyID()) return NotFound();

            _logger.Information($"initiated managing permissions for user type '{group.Name}' (ID: {userGroupId}).");

            // The allowed set is rebuilt on the server with the same claim filter, so a posted key
            // the current user could not see, or a null key, is never saved.
            var grantableKeys = new HashSet<string>(_discoveryService.GetAllPermissions()
                .Where(x => x.ClaimExpression is null || User.FindFirst(x.ClaimExpression!.Value.Key)?.Value == x.ClaimExpression.Value.Value)
                .Select(x => x.Key));
            // When no keys are posted, selectedKeys may be null, and the JSON null is then stored,
            // which the GET action reads as no permissions.
            var acceptedKeys = selectedKeys?.Where(k => k != null && grantableKeys.Contains(k)).ToList();

            group.AccessRight = JsonSerializer.Serialize(acceptedKeys);
            _context.UserTypes.Update(group);

            _logger.Information($"Permissions for user type '{group.Name}' (ID: {userGroupId}) updated successfully by user '{User.Identity.Name}'.");

            // This runs only after the updated AccessRight has been passed to Update.
            _permissionService.InvalidateGroup(userGroupId);

            TempData["Success"] = this.PeachText()["UserTypes.Permissions.Updated"].Value;
            return RedirectToAction(nameof(Index));
        }


        [HttpGet]
        public ActionResult Create()
        {
            return View(new Peach.Core.DatabaseContext.UserType());
        }

        [HttpPost]
        public ActionResult Create(Peach.Core.DatabaseContext.UserType model)
        {
            _logger.Information($"initiated creation of new user type '{model.Name}'.");
            // A new type always starts with an empty JSON permission array and a blank dashboard
            // template, and its CompanyID comes from the user's claim, not from the posted form.
            model.AccessRight = "[]";
            model.DefaultDashboardTemplate = "";
            model.CompanyID = this.User.CompanyID();
            var validation = _context.UserTypes.Validate(model);
            // Clearing ModelState throws away model-binding errors, so only the repository's
            // Validate results decide whether the save goes ahead.
            this.ModelState.Clear();
            foreach (var entry in validation)
            {
                this.ModelState.AddModelError(entry.Key, entry.Value);
            }
            if (this.ModelState.IsValid)
            {
                _context.UserTypes.Add(model);
                _logger.Information($"User type '{model.Name}' (ID: {model.ID}) created successfully.");
                return RedirectToAction(nameof(Index));
            }
            return View(model);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            var entity = _context.UserTypes.Get(id);
            // Only a type owned by another company gives NotFound here; an id that matches nothing
            // passes null to the view.
            if (entity != null && entity.CompanyID != this.User.CompanyID()) return NotFound();
            return View(entity);
        }

        [HttpPost]
        public ActionResult Edit(Peach.Core.DatabaseContext.UserType model)
        {
            _logger.Information($"initiated editing of user type '{model.Name}' (ID: {model.ID}).");
            var companyId = this.User.CompanyID();
            // The id must belong to the caller's company before anything is changed, and the
            // posted CompanyID is then overwritten with the caller's own.
            if (_context.UserTypes.Where(x => x.ID == model.ID && x.CompanyID == companyId).Count() == 0) return NotFound();
            model.CompanyID = companyId;
            // The permissions change only on the permissions screen, which saves grantable keys alone.
            model.AccessRight = _context.UserTypes.Get(model.ID).AccessRight;
            var validation = _context.UserTypes.Validate(model);
            this.ModelState.Clear();
            foreach (var entry in validation)
            {
                this.ModelState.AddModelError(entry.Key, entry.Value);
            }
            if (this.ModelState.IsValid)
            {
                _context.UserTypes.Update(model);
                _logger.Information($"User type '{model.Name}' (ID: {model.ID}) updated successfully.");
                // InvalidateGroup is called after every successful edit, even though AccessRight
                // keeps its stored value.
                _permissionService.InvalidateGroup(model.ID);
                return RedirectToAction(nameof(Index));
            }
            return View(model);
        }

        [HttpPost]
        public ActionResult Get(PeachEntityFramework.JQueryDataTables.JqdtParams model)
        {
            // All counts and data come from this company-filtered query. recordsTotal counts every
            // row of the company, while recordsFiltered and data apply the DataTables parameters,
            // and Draw is echoed back unchanged.
            var customEntityList = _context.UserTypes.Where(x => x.CompanyID == this.User.CompanyID());
            var result = new PeachEntityFramework.JQueryDataTables.Result
            {
                draw = model.Draw,
                recordsFiltered = customEntityList.Count(model),
                recordsTotal = customEntityList.Count(),
                data = customEntityList.Where(model).ToList()
            };
            return Json(result);
        }
    }
}
