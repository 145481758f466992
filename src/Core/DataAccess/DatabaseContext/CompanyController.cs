using Peach.Core.Auth;
using Peach.Core.DatabaseContext;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Linq;
using PeachEntityFramework.JQueryDataTables;
using Microsoft.AspNetCore.Authorization;


namespace Peach.Core.DataAccess.DatabaseContext
{
    /// <summary>
    /// Company maintenance screen controller. Routes go to Peach.Core.Controllers.CompanyController,
    /// the fuller screen of the same name.
    /// </summary>
    [NonController]
    [Authorize]
    [HasPermission(CorePermissions.ViewCompany)]
    public class CompanyController : Controller
    {
        /// <summary>
        /// The database context for the project.
        /// </summary>
        private IPeachCoreDBContext Context { get;  set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CompanyController" /> class.
        /// </summary>
        /// <param name="context">The database context.</param>
        public CompanyController(IPeachCoreDBContext context)
        {
            Context = context;
        }


        /// <summary>
        /// The default entry point.  Displays the list of Companies.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }


        /// <summary>
        /// This prepares all the lists for a model, in cases where we are going to reshow a view.
        /// Make sure to edit BOTH the Create and Edit actions to use it.
        /// </summary>
        public void InitDefaults()
        {
        }


        /// <summary>
        /// Creates a new Company.
        /// </summary>
        [HttpGet]
        public ActionResult Create()
        {
            // InitDefaults must also run on every path that reshows the view, or any lists it
            // prepares would be empty.
            InitDefaults();

            return View(new Company());
        }


        /// <summary>
        /// Creates a new Company.
        /// </summary>
        /// <param name="model">The model.</param>
        [HttpPost]
        [HasPermission(CorePermissions.EditCompany)]
        public ActionResult Create(Company model)
        {
            // Validation uses the data layer's rules on the bound model, so whatever the form
            // posted is checked by the same rules that apply on every save path.
            Dictionary<string, string> errors = Context.Companies.Validate(model);

            //Don't want to show the errors from the databinding, so we clear them.
            ModelState.Clear();

            //Add errors back.
            foreach (KeyValuePair<string, string> error in errors)
            {
                ModelState.AddModelError(error.Key, error.Value);
            }

            //You may want to perform additional validation here.  Just do them before the IsValid check.
            if (ModelState.IsValid)
            {
                // Add is reached only when the data layer reported no errors, because ModelState
                // was cleared and then holds only those errors.
                Context.Companies.Add(model);

                // Redirecting after a successful post means a browser refresh reloads the list
                // rather than resubmitting the form.
                return RedirectToAction("Index");
            }

            //reshowing the view, need to reinit lists.
            InitDefaults();

            // The posted model is returned, not a fresh one, so the user's input stays on the form
            // next to the errors.
            return View(model);
        }


        /// <summary>
        /// Shows the edit window.
        /// </summary>
        [HttpGet]
        public ActionResult Edit(int id)
        {
           InitDefaults();
           // No null check here: the view receives whatever Get returns for an unknown id.
           Company obj = Context.Companies.Get(id);
           return View(obj);
        }


        /// <summary>
        /// Updates the Company.
        /// </summary>
        /// <param name="model">The model.</param>
        [HttpPost]
        [HasPermission(CorePermissions.EditCompany)]
        public ActionResult Edit(Company model)
        {
            // Same rules as Create; an id that matches no record is left to the data layer's
            // Validate or Update to handle.
            Dictionary<string, string> errors = Context.Companies.Validate(model);

            //Don't want to show the errors from the databinding, so we clear them.
            ModelState.Clear();

            //Add errors back.
            foreach (KeyValuePair<string, string> error in errors)
            {
                ModelState.AddModelError(error.Key, error.Value);
            }

            //You may want to perform additional validation here.  Just do them before the IsValid check.
            if (ModelState.IsValid)
            {
                Context.Companies.Update(model);

                return RedirectToAction("Index");
            }

            //reshowing the view, need to reinit lists.
            InitDefaults();

            return View(model);
        }


        /// <summary>
        /// JQDT Web API Call. This is used by the Datatable Razor function to populate its listing.
        /// </summary>
        /// <param name="model">The JQDT Parameters.</param>
        [HttpPost]
        public ActionResult Get(JqdtParams model)
        {
            //Add a .Include(x => x.SomeTable) to the queryable if you need to include
            //related data, i.e. if you are going to show the name of a related record.
            var q = Context.Companies;

            //Only count is Direct Linq, the rest go through the JQdt Models to apply paging.
            var result = new Result
            {
                draw = model.Draw,
                recordsFiltered = q.Count(model),
                recordsTotal = q.Count(),
                data = q.Where(model).ToList()
            };

            // recordsTotal counts every company and recordsFiltered counts only those matching the
            // search, so the table can show "filtered from" totals. Draw is echoed back so the
            // client can discard responses that arrive out of order.
            return Json(result);
        }
    }
}
