/*
 * Serves a GET page in the UserManagement area, putting the result of
 * UMUsers.SelectListItem("username") into ViewBag before rendering one Razor view.
 */
using Microsoft.AspNetCore.Mvc;
using Peach.Entity.Framework.Core.Handlers;
using Peach.UserManagement.Common.DTO;
using System;
using Peach.Core.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Peach.UserManagement.Controllers
{
    [Area("UserManagement")]
    public class UMKPermissionStatusController : BaseController
    {
        [HttpGet]
        public ActionResult Index()
        {
            ViewBag.UsersForSelect = UMUsers.SelectListItem("username");

            // The full path bypasses MVC's default view lookup.
            return View("~/Areas/UserManagement/Views/UMKPermissionStatus/Index.cshtml");
        }

    }
}
