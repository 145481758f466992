/*
 * Serves the company pages and their data: a list page, a create form, editing of any company by
 * ID, a details page for the signed-in user's own company, and JSON rows for a DataTables grid.
 * Both POST handlers run the same steps: Context.Companies.Validate checks the model, its errors
 * replace ModelState, and only a valid model is saved and followed by a redirect. Otherwise the
 * same view is shown again with the errors. Edit builds its model from raw form fields through a
 * JObject and, after a successful update, passes that same JObject to every page extension
 * registered for the "Edit" action.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using PeachEntityFramework.Core;
using PeachEntityFramework.JQueryDataTables;
using Peach.Core.Auth;
using Peach.Core.DatabaseContext;
using Peach.Core.Interfaces;
using Peach.Core.Services;

namespace Peach.Core.Controllers
{
    /// <summary>
    /// Every action needs the ViewCompany permission, and the two POST actions that change data
    /// also need EditCompany.
    /// </summary>
    [Authorize]
    [HasPermission(CorePermissions.ViewCompany)]
    public class CompanyController : Controller
    {
        private readonly PageExtensionService _extensionService;
        private readonly ILoggerService _logger;

        private IPeachCoreDBContext Context { get; set; }

        public CompanyController(IPeachCoreDBContext context, PageExtensionService extensionService, ILoggerService logger)
        {
            Context = context;
            _extensionService = extensionService;
            _logger = logger;
        }
        #region Create / Edit / Get
        public ActionResult Index()
        {
            return View();
        }

        public void InitDefaults()
        {
        }

        [HttpGet]
        public ActionResult Create()
        {
            InitDefaults();
            return View(new Company());
        }

        [HttpPost]
        [HasPermission(CorePermissions.EditCompany)]
        public ActionResult Create(Company model)
        {
            _logger.Information($"initiated creation of a new company: '{model.Name}'.");
            var errors = Context.Companies.Validate(model);
            // Clearing first drops the model binder's own errors, so validity depends only on what
            // Validate returns.
            ModelState.Clear();
            foreach (var (key, errorMessage) in errors)
            {
                ModelState.AddModelError(key, errorMessage);
            }
            if (ModelState.IsValid)
            {
                Context.Companies.Add(model);
                _logger.Information($"Company '{model.Name}' (ID: {model.ID}) created successfully.");
                return RedirectToAction("Index");
            }
            InitDefaults();
            return View(model);
        }

        [HttpGet]
        public ActionResult Edit(int id)
        {
            InitDefaults();
            IEnumerable<PageExtensionModel<CompanyController>> extensions = _extensionService.GetExtensionsForAction<CompanyController>("Edit");
            this.ViewBag.Extensions = extensions;
            var model = Context.Companies.Get(id);
            return View(model);
        }

        [HttpGet]
        public virtual ActionResult Details()
        {
            InitDefaults();
            IEnumerable<PageExtensionModel<CompanyController>> extensions = _extensionService.GetExtensionsForAction<CompanyController>("Details");
            this.ViewBag.Extensions = extensions;
            // The company comes from the signed-in user's claims, not from the route, so this page
            // only ever shows the user's own company.
            var model = Context.Companies.Get(User.CompanyID());
            return View(model);
        }

        /// <summary>
        /// Edits the company details.
        /// </summary>
        /// <param name="formData">The posted form data.</param>
        /// <returns></returns>
        [HttpPost]
        [HasPermission(CorePermissions.EditCompany)]
        public ActionResult Edit(IFormCollection formData)
        {
            var obj = new JObject();
            var keys = formData.Keys;
            foreach (var item in keys)
            {
                // Checkbox fields post "on" or "off"; they become "true" or "false" so ToObject
                // can bind them to booleans. Because the whole value is exactly "on" or "off", the
                // Replace calls turn it into just "true" or "false".
                if (formData[item].ToString() == "on" || formData[item].ToString() == "off")
                {
                    obj[item] = formData[item].ToString().Replace("on", "true").Replace("off", "false");
                }
                else
                {
                    // Every other field stays a string, and ToObject converts it to the type of
                    // the matching Company property.
                    obj[item] = formData[item].ToString();
                }
            }
            Company model = obj.ToObject<Company>();
            _logger.Information($"initiated editing of company '{model.Name}' (ID: {model.ID}).");
            var errors = Context.Companies.Validate(model);
            ModelState.Clear();
            foreach (var (key, errorMessage) in errors)
            {
                ModelState.AddModelError(key, errorMessage);
            }
            if (ModelState.IsValid)
            {

                Context.Companies.Update(model);
                // Distinct runs an extension instance only once, even if it is registered for
                // several "Edit" entries. Each extension gets the full JObject, so it can read
                // posted fields that Company does not have.
                var extensions = _extensionService.GetExtensionsForAction<CompanyController>("Edit")
                   .Select(m => m.ExtensionInstance).Distinct();

                foreach (var extension in extensions)
                {
                    extension.Edit(obj);
                }
                _logger.Information($"Company '{model.Name}' (ID: {model.ID}) updated successfully.");
                return RedirectToAction("Index", "Dashboard");
            }
            InitDefaults();
            return View(model);
        }


        /// <summary>
        /// Get data for the DataTables grid
        /// </summary>
        /// <param name="model">The model.</param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Get(JqdtParams model)
        {

            var companies = Context.Companies;
            // draw is sent back so the grid can match the reply to its request. recordsFiltered
            // counts the rows that match the grid's search, and recordsTotal counts all companies.
            var companiesResult = new Result
            {
                draw = model.Draw,
                recordsFiltered = companies.Count(model),
                recordsTotal = companies.Count(),
                data = companies.Where(model).ToList()
            };
            return Json(companiesResult);
        }
        #endregion
    }
}
