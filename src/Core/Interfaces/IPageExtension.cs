using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;

namespace Peach.Core.Interfaces
{
    /// <summary>
    /// Each hook receives the page model as an untyped JObject and reports success as a bool.
    /// </summary>
    public interface IPageExtension<TController> : IPageExtension
        where TController : Controller
    {
        bool Create(JObject model);
        bool Edit(JObject model);
        bool Delete(JObject model);
        bool Details(JObject model);
    }
}

namespace Peach.Core.Interfaces
{
    /// <summary>
    /// A part a plugin adds to a core page: the partial view it renders there, and the actions
    /// (Create, Edit, Delete, Details) whose pages it joins.
    /// </summary>
    public interface IPageExtension
    {
        IEnumerable<string> Actions { get; }
        string PartialViewName { get; }
    }
}
