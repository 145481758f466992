using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Peach.Core.DatabaseContext;
using Peach.Entity.Framework.Core.Handlers;
using Peach.UserManagement.Common.DTO;

namespace Peach.Core.Common;

/// <summary>
/// Base of the user-management screens: data handlers over the signed-in user's company.
/// </summary>
[Authorize]
public abstract class BaseController : Controller
{
    /// <summary>The users of the signed-in user's company.</summary>
    protected DataHandler<UMUser> UMUsers => new(() => HttpContext.RequestServices.GetRequiredService<IPeachCoreDBContext>()
        .GetUsersByCompanyID(User.CompanyID())
        .Select(u => new UMUser { ID = u.ID, Username = u.UserName }));
}
